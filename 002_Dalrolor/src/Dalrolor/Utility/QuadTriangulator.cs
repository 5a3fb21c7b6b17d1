/*
 * Defines a vertex holding a position and a normal that can be linearly interpolated and reduced
 * to its height, an empty generic quad type, and a triangulator that steps through a quad index
 * array four entries at a time and returns the collected indices as a short array.
 */
using System.Collections.Generic;
using System.Linq;

using Microsoft.Xna.Framework;

namespace Dalrolor.Utility
{
	internal struct MyVertex : IAddable<MyVertex>
	{
		public Vector3 Position;
		public Vector3 Normal;
		
		/// <summary>
		/// Interpolates position and normal with the same factor, so value 0 yields this vertex, 1
		/// yields other, and 0.5 the midpoint of both.
		/// </summary>
		public MyVertex Lerp (MyVertex other, float value)
		{
			return new MyVertex {
				Position = Vector3.Lerp (this.Position, other.Position, value),
				Normal = Vector3.Lerp (this.Normal, other.Normal, value),
			};
		}
		
		
		/// <summary>
		/// Reduces the vertex to one scalar, its Y height.
		/// </summary>
		public float GetBestRepresentation ()
		{
			return Position.Y;
		}
	}


	public class Quad<T> where T : struct, IAddable<T>
	{


		#region Constructor

		public Quad ()
		{
		}

		#endregion
	}

	public class QuadTriangulator<T> where T : struct
	{
		public short[] Triangulate (List<T> vertices, short[] quadIndices, int maxLevels, float threshold)
		{
			List<short> outIndices = new List<short> ();
			// Each quad occupies four consecutive entries of quadIndices.
			for (int i = 0; i < quadIndices.Length; i += 4) {
				
			}
			
			return outIndices.ToArray ();
	
		}
	}
}
