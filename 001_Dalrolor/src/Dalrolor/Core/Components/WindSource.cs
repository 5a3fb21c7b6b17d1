/*
 * Stores a wind emitter's settings: whether it is at maximum, whether it is directional, its range
 * and its direction vector. It writes them to and reads them from a binary stream, or copies them
 * from a template. Serialize and Deserialize share one fixed field order.
 */
using System.IO;

using Dalrolor.Core.XNA;

namespace Dalrolor.Core.Components
{
	public class WindSource : Component
	{
		private const byte CurrentVersion = 1;

		private bool isMax;
		private bool isDirectional;
		private float range;
		private Microsoft.Xna.Framework.Vector2 direction;

		public WindSource() : base(4) 
	    {         
	        
	    }
	    
        public bool IsMax
        {
            get { return isMax; }
            set { isMax = value; }
        }
        
        public bool IsDirectional
        {
            get { return isDirectional; }
            set { isDirectional = value; }
        }
        
        
        public float Range
        {
            get { return range; }
            set { range = value; }
        }
        
        public Microsoft.Xna.Framework.Vector2 Direction
        {
            get { return direction; }
            set { direction = value; }
        }


		public override void Init()
		{
            
        }

		public override void Reset()
		{
            
        }
        
        /// <summary>
        /// Reads the layout Serialize writes, in the same order: one version byte, two one-byte
        /// booleans, then three four-byte floats for Range, X and Y, 15 bytes in all.
        /// </summary>
        public override void Deserialize(BinaryReader reader)
        {        	
        	byte version = reader.ReadByte();
        	this.IsMax = reader.ReadBoolean();
        	this.IsDirectional = reader.ReadBoolean();
        	this.Range = reader.ReadSingle();
        	
        	float x = reader.ReadSingle();
        	float y = reader.ReadSingle();
        	
        	this.Direction = new Microsoft.Xna.Framework.Vector2(x, y);
        }
        
        public override void Serialize(BinaryWriter writer)
        {
        	writer.Write(CurrentVersion);        	
        	writer.Write(this.IsMax);
        	writer.Write(this.IsDirectional);
        	writer.Write(this.Range);
        	
        	writer.Write(this.Direction.X);
        	writer.Write(this.Direction.Y);
        }
        
        /// <summary>
        /// Returns true for any template, so this component is always reported as differing from
        /// it.
        /// </summary>
        public override bool IsDifferent(Entity entity, Component template)
        {
            return true;
        }
        
        public override void ApplyFromTemplate(Component template)
        {
        	// The template must be a WindSource, or the cast gives null and the next line throws.
        	// Direction is a struct, so the vector is copied by value.
        	WindSource source = template as WindSource;
            
        	this.IsMax = source.IsMax;
        	this.IsDirectional = source.IsDirectional;
        	
        	this.Range = source.Range;
        	this.Direction = source.Direction;
        }
	}
}
