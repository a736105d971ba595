/*
 * Declares an internal class holding no fields, state or behavior.
 */
#region Using Directives

using System.Resources;

using CyleNor.Core.Localization;

#endregion

namespace CyleNor.UserInterface.Controls
{
  internal class resfinder
  {
    /// <summary>
    /// The body is empty, so creating an instance does nothing.
    /// </summary>
    public resfinder()
    {
    }
  }
}
