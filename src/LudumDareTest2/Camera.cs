/*
 * Builds a pixel-space orthographic projection and the world-space volume it covers, for use in
 * culling. Update derives Position from LookAt and DirectionToViewer, sets View to identity and
 * Projection to an orthographic map of width by height pixels. It then casts the four frustum edge
 * rays against two horizontal planes to fill BoundingCorners and BoundingBox, and stores the far
 * corners in the space of a look-at view. Callers change LookAt or DirectionToViewer and must call
 * Update before reading any derived value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace LudumDareTest2
{
    class Camera
    {
        private static Vector3 lookAtInit = new Vector3(10, 0, 10);
        private int width, height;
        
        /// <summary>
        /// The upper plane sits this far above MinMaxHeight.Y.
        /// </summary>
        private static float HeightOfWorldBoundingBox = 6.5f;

        

        /// <summary>
        /// Position, View and Projection stay at their defaults (zero matrices for the two
        /// matrices) until Update runs.
        /// </summary>
        public Camera(string name, int width, int height)
        {
            LookAt = lookAtInit;
            DirectionToViewer = Vector3.Normalize(new Vector3(-10, 10, 10));
            this.width = width;
            this.height = height;
            this.Name = name;
            BoundingCorners = new Vector3[8];
            BoundingFrustum = new BoundingFrustum(Matrix.Identity);
        }

        public Vector3 LookAt { get; set; }
        public Vector2 MinMaxHeight { get; set; }
        public Vector3 DirectionToViewer { get; set; }
        public Vector3 Position { get; set; }
        public Matrix View { get; private set; }
        public Matrix Projection { get; private set; }
        public Vector3 Zoom { get; private set; }
        public bool IsOrthographic { get { return isOrthographic; } }

        public Vector3[] FrustumCornersVS { get { return frustumCornersVS; } }
        Vector3[] frustumCornersVS = new Vector3[4]; 

        /// <summary>
        /// Pixels per world unit. The mouse-input system divides screen positions by it, so at 32 a
        /// 64-pixel offset is 2 units.
        /// </summary>
        public float Scale = 32;
        private bool isOrthographic = true;
        private Vector3[] frustumCornerWorker = new Vector3[8];
        private Vector3[] frustumCornerWorkerVS = new Vector3[8];

        public BoundingFrustum BoundingFrustum
        {
            get;
            private set;
        }
        public Vector3[] BoundingCorners
        {
            get;
            private set;
        }

        public Camera Clone()
        {
            var result = new Camera(
                Name, width, height);
            result.LookAt = LookAt;
            result.MinMaxHeight = MinMaxHeight;
            result.DirectionToViewer = DirectionToViewer;
            result.Position = Position;
            result.View = View;
            result.Projection = Projection;
            result.Zoom = Zoom;
            result.Scale = Scale;
            result.BoundingBox = BoundingBox;
            // Arrays are copied into the clone's own arrays and the frustum is rebuilt from its
            // matrix, so updating one camera leaves the other as it was.
            FrustumCornersVS.CopyTo(result.frustumCornersVS, 0);
            BoundingCorners.CopyTo(result.BoundingCorners, 0);
            result.BoundingFrustum = new BoundingFrustum(BoundingFrustum.Matrix);
            return result;
        }

        public void Update()
        {
            // update camera position
            Position = DirectionToViewer + LookAt;
            var lookAtView = Matrix.CreateLookAt(Position, LookAt, Vector3.Up);
            View = Matrix.Identity;
            // Maps x from 0 to width and y from height to 0, so pixel coordinates with y pointing
            // down fill the screen. The translation applied first shifts every point half a pixel
            // toward the origin.
            var orthographic = Matrix.CreateOrthographicOffCenter(0, width, height, 0, 0, 1);
            var halfPixelOffset = Matrix.CreateTranslation(-0.5f, -0.5f, 0);
            Projection = halfPixelOffset * orthographic;
            BoundingFrustum.Matrix = View * Projection;

            // Create frustum corners based off viewport
            BoundingFrustum.GetCorners(frustumCornerWorker);
            var min = new Vector3(float.MaxValue);
            var max = new Vector3(float.MinValue);

            // GetCorners puts the four near corners at indices 0 to 3 and the matching far corners
            // at 4 to 7, so corners i and i + 4 bound one edge ray.
            for (int i = 0; i < 4; i++)
            {
                Vector3 direction = Vector3.Normalize(frustumCornerWorker[i + 4] - frustumCornerWorker[i]);

                // see where this ray intersects with the minimum height's Y plane. A ray parallel
                // to the planes (identity view, orthographic projection) meets neither, so its own
                // near and far ends stand for the two hits.
                float planeRelative = direction.Y == 0 ? 0 : -(frustumCornerWorker[i].Y - MinMaxHeight.X) / direction.Y;
                // When the ray is not parallel, planeRelative is the distance along it to the
                // plane. For example, a corner at Y 10 with direction.Y -0.5 and a lower plane at
                // 0 gives 20, landing at Y 0.
                Vector3 point = frustumCornerWorker[i] + (direction * planeRelative);
                min = Vector3.Min(min, point);
                max = Vector3.Max(max, point);
                // Even slots hold the lower hit and odd slots the upper hit of the same ray. All
                // eight points feed min and max, which become BoundingBox.
                BoundingCorners[i * 2] = point;

                var boxHeight = MinMaxHeight.Y + HeightOfWorldBoundingBox;
                // see where the ray intersects with the max box
                planeRelative = direction.Y == 0 ? Vector3.Distance(frustumCornerWorker[i + 4], frustumCornerWorker[i]) : -(frustumCornerWorker[i].Y - boxHeight) / direction.Y;
                point = frustumCornerWorker[i] + (direction * planeRelative);
                min = Vector3.Min(min, point);
                max = Vector3.Max(max, point);
                BoundingCorners[i * 2 + 1] = point;
            }
            // store this info for later culling algo's
            BoundingBox = new BoundingBox(min, max);

            // The look-at view is used only here, and only the far four corners in its space are
            // kept.
            Vector3.Transform(frustumCornerWorker, ref lookAtView, frustumCornerWorkerVS);
            for (int i = 0; i < 4; i++)
            {
                frustumCornersVS[i] = frustumCornerWorkerVS[i + 4];
            }
        }

        public string Name
        {
            get;
            set;
        }

        public BoundingBox BoundingBox
        {
            get;
            private set;
        }
    }
}
