// Small stand-in for the netDxf library: layers (LAYER table) and blocks (BLOCKS section).
using System.Collections.Generic;
using netDxf.Entities;
using netDxf.Tables;

namespace netDxf.Tables
{
    public class Layer
    {
        public string Name { get; private set; }
        public AciColor Color { get; set; }

        public Layer(string name)
        {
            Name = name;
            Color = AciColor.Default;
        }
    }
}

namespace netDxf.Blocks
{
    public class Block
    {
        public string Name { get; private set; }
        public Layer Layer { get; set; }
        public Vector3f BasePoint { get; set; }
        public List<IEntityObject> Entities { get; private set; }

        public Block(string name)
        {
            Name = name;
            Entities = new List<IEntityObject>();
        }
    }
}
