/*
 * Builds a screen-space orthographic projection sized to the given width and height. Each Update
 * recomputes the position, matrices, frustum and a world bounding box from LookAt,
 * DirectionToViewer and MinMaxHeight. Set those inputs and then call Update, because the read-only
 * results stay stale until then. Clone gives the copy its own corner arrays and frustum, so
 * changing one camera does not change the other.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace LudumDareTest2
{
	class Camera
	{
		private static Vector3 lookAtInit = new Vector3(10.0f, 0.0f, 10.0f);
		/// <summary>
		/// Update adds this to MinMaxHeight.Y to get the top plane where the bounding box is cut.
		/// </summary>
		private static float HeightOfWorldBoundingBox = 6.5f;



		private int width;
		private int height;
		private Vector3 lookAt;
		private Vector2 minMaxHeight;
		private Vector3 directionToViewer;
		private Vector3 position;
		private Matrix view;
		private Matrix projection;
		private Vector3 zoom;
		private bool isOrthographic = true;
		/// <summary>
		/// These are scratch arrays reused by Update: eight frustum corners in world space, the
		/// same corners in view space, and the four far corners kept for callers.
		/// </summary>
		private Vector3[] frustumCornerWorker = new Vector3[8];
		private Vector3[] frustumCornerWorkerVS = new Vector3[8];
		private Vector3[] frustumCornersVS = new Vector3[4];
		private BoundingFrustum boundingFrustum;
		private Vector3[] boundingCorners;
		private string name;
		private BoundingBox boundingBox;


		public float Scale = 32.0f; 

		public Camera( string name, int width, int height )
		{
			this.LookAt = lookAtInit;
			// Update adds this unchanged to LookAt, so the camera sits one unit from the target
			// along the normalized (-1, 1, 1) direction.
			this.DirectionToViewer = Vector3.Normalize( new Vector3( -10.0f, 10.0f, 10.0f ) );
			this.width = width;
			this.height = height;
			this.Name = name;
			this.BoundingCorners = new Vector3[8];
			this.BoundingFrustum = new BoundingFrustum( Matrix.Identity );
		}

		public Vector3 LookAt { get { return this.lookAt; } set { this.lookAt = value; } }
		public Vector2 MinMaxHeight { get { return this.minMaxHeight; } set { this.minMaxHeight = value; } }
		public Vector3 DirectionToViewer { get { return this.directionToViewer; } set { this.directionToViewer = value; } }
		public Vector3 Position { get { return this.position; } set { this.position = value; } }
		public Matrix View { get { return this.view; } private set { this.view = value; } }
		public Matrix Projection { get { return this.projection; } private set { this.projection = value; } }
		public Vector3 Zoom { get { return this.zoom; } private set { this.zoom = value; } }
		public bool IsOrthographic { get { return this.isOrthographic; } }
		public Vector3[] FrustumCornersVS { get { return this.frustumCornersVS; } }
		public BoundingFrustum BoundingFrustum { get { return this.boundingFrustum; } private set { this.boundingFrustum = value; } }
		public Vector3[] BoundingCorners { get { return this.boundingCorners; } private set { this.boundingCorners = value; } }

		public Camera Clone()
		{
			Camera clone = new Camera(this.Name, this.width, this.height);
			clone.LookAt = this.LookAt;
			clone.MinMaxHeight = this.MinMaxHeight;
			clone.DirectionToViewer = this.DirectionToViewer;
			clone.Position = this.Position;
			clone.View = this.View;
			clone.Projection = this.Projection;
			clone.Zoom = this.Zoom;
			clone.Scale = this.Scale;
			clone.BoundingBox = this.BoundingBox;
			this.FrustumCornersVS.CopyTo( clone.frustumCornersVS, 0 );
			this.BoundingCorners.CopyTo( clone.BoundingCorners, 0 );
			// The clone gets a new frustum rather than the same instance, so a later Update on
			// either camera does not move the other's frustum.
			clone.BoundingFrustum = new BoundingFrustum( this.BoundingFrustum.Matrix );
			return clone;
		}

		public void Update()
		{
			this.Position = this.DirectionToViewer + this.LookAt;

			Matrix viewLH = Matrix.CreateLookAt( this.Position, this.LookAt, Vector3.Up );
			// viewLH is used only further down, to bring the frustum corners into view space. The
			// stored View stays identity, so world coordinates go straight into the projection.
			this.View = Matrix.Identity;

			// Maps x from 0..width and y from height..0 onto clip space, so y grows downward like
			// screen pixels. The half-pixel shift is applied first, so pixel (0.5, 0.5) lands on
			// the top-left clip corner (-1, 1).
			Matrix projectionOrtho = Matrix.CreateOrthographicOffCenter( 0.0f, this.width, this.height, 0.0f, 0.0f, 1.0f );
			Matrix moveToCenter = Matrix.CreateTranslation( -0.5f, -0.5f, 0.0f );
			this.Projection = moveToCenter * projectionOrtho;


			//http://stackoverflow.com/questions/2998398/issue-3d-frustum-gizmo
			// First update the BoundingFrustum with our new matrix
			BoundingFrustum.Matrix = this.View * this.Projection;

			// Now work out the world corners of this frustum 'shape'
			Vector3 cameraCornerVector = Vector3.Zero; // Vector to translate from viewpoint to camera area.
			BoundingFrustum.GetCorners( this.frustumCornerWorker );

			Vector3 intersectionMin = new Vector3( float.MaxValue );
			Vector3 intersectionMax = new Vector3( float.MinValue );

			// Pairs near corner i with far corner i + 4, following the frustum's corner order, and
			// walks that edge. It records where the edge crosses the bottom plane Y =
			// MinMaxHeight.X and the top plane Y = MinMaxHeight.Y + 6.5, and all eight points feed
			// the min/max for the box.
			for ( int i = 0; i < 4; i++ )
			{
				Vector3 directionNormal = Vector3.Normalize( this.frustumCornerWorker[i + 4] - this.frustumCornerWorker[i] );

				// Do planar intersections with -Y. An edge parallel to the planes (identity view,
				// orthographic projection) meets neither, so its own near and far ends stand in.
				float t1 = directionNormal.Y == 0 ? 0 : -( this.frustumCornerWorker[i].Y - this.MinMaxHeight.X ) / directionNormal.Y;
				Vector3 intersection1 = this.frustumCornerWorker[i] + directionNormal * t1;

				intersectionMin = Vector3.Min( intersectionMin, intersection1 );
				intersectionMax = Vector3.Max( intersectionMax, intersection1 );

				this.BoundingCorners[i * 2] = intersection1;

				// Do planar intersections with +Y
				float t2 = directionNormal.Y == 0 ? Vector3.Distance( this.frustumCornerWorker[i + 4], this.frustumCornerWorker[i] ) : -( this.frustumCornerWorker[i].Y - ( this.MinMaxHeight.Y + LudumDareTest2.Camera.HeightOfWorldBoundingBox ) ) / directionNormal.Y;
				Vector3 intersection2 = this.frustumCornerWorker[i] + directionNormal * t2;
				
				intersectionMin = Vector3.Min( intersectionMin, intersection2 );
				intersectionMax = Vector3.Max( intersectionMax, intersection2 );


				this.BoundingCorners[i * 2 + 1] = intersection2;
			}
			this.BoundingBox = new BoundingBox( intersectionMin, intersectionMax );

			// The corners go through viewLH here, not the identity View, so FrustumCornersVS is
			// relative to an eye at Position looking at LookAt.
			Vector3.Transform( this.frustumCornerWorker, ref viewLH, this.frustumCornerWorkerVS );
			// First 4 corners as viewarea boundary;
			for ( int i = 0; i < 4; i++ )
				this.FrustumCornersVS[i] = this.frustumCornerWorkerVS[i + 4];

		}

		public string Name { get { return this.name; } set { this.name = value; } }
		public BoundingBox BoundingBox { get { return this.boundingBox; } private set { this.boundingBox = value; } }
	}
}
