/*
 * Describes where one application and its view live and creates them by reflection. Only the
 * namespace and two type names are stored; file names and full type names are derived from them on
 * every read, so changing a property changes all derived values. CreateApplication and CreateView
 * load the matching assembly from the folder of the executing assembly and instantiate the named
 * type.
 */
using System;
using System.IO;
using System.Reflection;

namespace CyleNor.Core.Configuration
{
    public class CApplicationInfo
    {
        private string _AppTypeName;
        private string _ViewTypeName;
        private string _Namespace;
    
        public string AppTypeName
        {
            get
            {
                return _AppTypeName;
            }
            set
            {
                _AppTypeName = value;
            }
        }
        
        public string ViewTypeName
        {
            get
            {
                return _ViewTypeName;
            }
            set
            {
                _ViewTypeName = value;
            }
        }
        
        public string ApplicationNamespace
        {
            get
            {
                return _Namespace;
            }
            set
            {
                _Namespace = value;
            }
        }
        
        /// <summary>
        /// Derived on each read: namespace "CyleNor.Application.Disto" gives
        /// "CyleNor.Application.Disto.UserInterface".
        /// </summary>
        public string ViewNamespace
        {
            get
            {
                return _Namespace + ".UserInterface";
            }
        }
        
        public string ApplicationAssemblyFileName
        {
            get
            {
                // Assemblies are looked up next to the executing assembly, not in the working
                // directory; namespace "CyleNor.Application.Disto" gives
                // "<dir>/CyleNor.Application.Disto.dll".
                return Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), _Namespace + ".dll");
            }
        }
        
        public string ViewAssemblyFileName
        {
            get
            {
                return Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), _Namespace + ".UserInterface.dll");
            }
        }
        
        public string AppFullTypeName
        {
            get
            {
                return _Namespace + "." + _AppTypeName;
            }
        }
        
        public string ViewFullTypeName
        {
            get
            {
                // With view type "CDistoAppViewND" this yields
                // "CyleNor.Application.Disto.UserInterface.CDistoAppViewND".
                return ViewNamespace + "." + _ViewTypeName;
            }
        }
        
        public CApplicationInfo(string p_Namespace, string p_AppTypeName, string p_ViewTypeName)
        {
            _Namespace = p_Namespace;
            _AppTypeName = p_AppTypeName;
            _ViewTypeName = p_ViewTypeName;
        }
        
        public object CreateApplication()
        {			
            Assembly assembly = Assembly.LoadFile(ApplicationAssemblyFileName);
            // GetType returns null for a name not in the assembly, and CreateInstance then throws
            // ArgumentNullException; the type needs a public parameterless constructor.
            Type type = assembly.GetType(AppFullTypeName);
            return Activator.CreateInstance(type);
        }
        
        public object CreateView()
        {			
            Assembly assembly = Assembly.LoadFile(ViewAssemblyFileName);
            Type type = assembly.GetType(ViewFullTypeName);
            return Activator.CreateInstance(type);
        }
    }
}
