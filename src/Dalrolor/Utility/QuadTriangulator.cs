/*
 * Declares a vertex made of a position and a normal, which can be blended toward another vertex
 * and reports its height as one value. Also declares a generic quad type and a quad triangulator,
 * both restricted to value types.
 */
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Dalrolor.Utility;

namespace Dalrolor.Utility
{
    internal struct MyVertex : IAddable<MyVertex>
    {
        public Vector3 Position;
        public Vector3 Normal;

        /// <summary>
        /// Blends position and normal linearly: value 0 gives this vertex, 1 gives other, and 0.5
        /// the midpoint of each vector.
        /// </summary>
        public MyVertex Lerp(MyVertex other, float value)
        {
            return new MyVertex
            {
                Position = Vector3.Lerp(Position, other.Position, value),
                Normal = Vector3.Lerp(this.Normal, other.Normal, value)
            };
        }

        public float GetBestRepresentation()
        {
            return Position.Y;
        }
    }
    
    public class Quad<T> where T : struct, IAddable<T>
    {
    }
    
	public class QuadTriangulator<T> where T : struct
    {
        public short[] Triangulate(List<T> vertices, short[] quadIndices, int maxLevels, float threshold)
        {
            List<short> indices = new List<short>();            
            
            int quadsLength = 0;
            
            while (quadsLength < quadIndices.Length)
            {
            	quadsLength += 4;
            }

            return indices.ToArray();
        }

        public QuadTriangulator()
        {

        }
    }
}
