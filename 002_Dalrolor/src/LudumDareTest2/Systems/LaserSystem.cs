/*
 * Traces colored laser beams across a rectangular grid of puzzle pieces each frame and builds the
 * quads that draw them. OnProcessEntities first maps each piece's rounded position into
 * gridLiveIds, resolves pieces that land on an occupied cell through the overlap rule, collects
 * sources and clears receptor flags. It then walks each beam cell by cell: vanish, filter,
 * receptor and deflector pieces change the beam's color or direction or end it, and
 * AddLaserSegment appends one quad per cell. Draw renders whatever segments the most recent
 * OnProcessEntities left in laserVertices.
 */
using System;
using System.Collections.Generic;
using Dalrolor.Core;
using Dalrolor.Core.Components;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Dalrolor;

namespace LudumDareTest2.Systems
{
	class LaserSystem : EntitySystem
    {
        /// <summary>
        /// Segments stored per frame at most; at four vertices each, the highest index is 799,
        /// which fits the short index buffer.
        /// </summary>
        const int MaxPrimitives = 200;

        /// <summary>
        /// Extra vertical stretch applied in Draw's world matrix on top of the camera scale.
        /// </summary>
        public static float philScale = 1.25f;

        /// <summary>
        /// Per-draw drift of the two noise positions passed to the laser shader.
        /// </summary>
        Vector2 visualNoiseVelocity1;
        Vector2 visualNoiseVelocity2;
        Vector2 visualNoisePosition1;
        Vector2 visualNoisePosition2;
        Effect laserEffect;

        /// <summary>
        /// Live id of the piece in each cell at index x + y * Grid.Width, or -1 for an empty cell;
        /// rebuilt from scratch every OnProcessEntities.
        /// </summary>
        int[] gridLiveIds = new int[1];
        /// <summary>
        /// Pieces that lost an overlap this frame; they are tinted slate gray after tracing.
        /// </summary>
        List<int> bannedLiveIds = new List<int>();
        /// <summary>
        /// Flattened cell indices of the beam sources, which are the pieces whose effect is None.
        /// </summary>
        List<int> laserSourceIndices = new List<int>();
        /// <summary>
        /// Cell-and-direction keys already visited by the beam currently being traced.
        /// </summary>
        HashSet<int> tracedSteps = new HashSet<int>();

        /// <summary>
        /// Four quad corners per travel direction, relative to the segment's cell: +X at 0, -X at
        /// 4, -Y at 8, +Y at 12. For +X the quad spans x+0.5 to x+1.5 and y to y+1, one cell long.
        /// </summary>
        Vector3[] offsets = new Vector3[]
        {
            new Vector3(0.5f, 0.0f, 0.0f), new Vector3(1.5f, 0.0f, 0.0f), new Vector3(0.5f, 1.0f, 0.0f), new Vector3(1.5f, 1.0f, 0.0f), // normal
            new Vector3(0.5f, 1.0f, 0.0f), new Vector3(-0.5f, 1.0f, 0.0f), new Vector3(0.5f, 0.0f, 0.0f), new Vector3(-0.5f, 0.0f, 0.0f), // rotated left
            new Vector3(0.0f, 0.5f, 0.0f), new Vector3(0.0f, -0.5f, 0.0f), new Vector3(1.0f, 0.5f, 0.0f), new Vector3(1.0f, -0.5f, 0.0f), // rotated down
            new Vector3(1.0f, 0.5f, 0.0f), new Vector3(1.0f, 1.5f, 0.0f), new Vector3(0.0f, 0.5f, 0.0f), new Vector3(0.0f, 1.5f, 0.0f)  // rotated right
        };
        VertexPositionColorTexture[] laserVertices = new VertexPositionColorTexture[MaxPrimitives * 4];
        short[] laserIndices = new short[MaxPrimitives * 6];

        Game game;
        IComponentMapper<Placement> placementComponents;
        IComponentMapper<Aspect> aspectComponents;
        IComponentMapper<LaserInteractive> laserComponents;
        Camera camera;

        public Rectangle Grid { get; set; }

		/// <summary>
		/// The ids 16, 3 and 1 match the LaserInteractive, Placement and Aspect managers fetched
		/// below.
		/// </summary>
		public LaserSystem(Camera camera, Game game)
			: base(new int[] { 16, 3, 1 }, null)
        {
            laserComponents = EntityManager.Main.GetComponentManager<LaserInteractive>(16);
            placementComponents = EntityManager.Main.GetComponentManager<Placement>(3);
            aspectComponents = EntityManager.Main.GetComponentManager<Aspect>(1);

            this.camera = camera;
            this.game = game;

            this.laserEffect = game.Content.Load<Effect>("Effects\\Laser");
            Texture2D noiseTexture = game.Content.Load<Texture2D>("Textures\\Noise");
            Texture2D motionTexture = game.Content.Load<Texture2D>("Textures\\Motion");
            this.laserEffect.Parameters["NoiseTexture"].SetValue(noiseTexture);
            this.laserEffect.Parameters["MotionTexture"].SetValue(motionTexture);

            // Default indices
            short index = 0;

            // Each quad uses vertices v..v+3 as triangles (v, v+1, v+2) and (v+2, v+1, v+3), so
            // segment 1 gets indices 4,5,6,6,5,7.
            for (int i = 0; i < MaxPrimitives; i++)
            {
                laserIndices[i * 6 + 0] = index;
                laserIndices[i * 6 + 1] = (short)(index + 1);
                laserIndices[i * 6 + 2] = (short)(index + 2);
                laserIndices[i * 6 + 3] = (short)(index + 2);
                laserIndices[i * 6 + 4] = (short)(index + 1);
                laserIndices[i * 6 + 5] = (short)(index + 3);

                index += 4;
            }

            var random = new Random();
            // Each velocity is a random direction with both components non-negative, normalized
            // and then scaled. NextDouble is below 1, so for a noise texture two or more texels
            // wide the Max picks 0.5.
            visualNoiseVelocity1 = new Vector2((float)random.NextDouble(), (float)random.NextDouble());
            visualNoiseVelocity1 = Vector2.Normalize(visualNoiseVelocity1);
            visualNoiseVelocity2 = new Vector2((float)random.NextDouble(), (float)random.NextDouble());
            visualNoiseVelocity2 = Vector2.Normalize(visualNoiseVelocity2);
            visualNoiseVelocity1 *= (float)Math.Max(random.NextDouble() / noiseTexture.Width, 0.5);
            visualNoiseVelocity2 *= (float)Math.Max(random.NextDouble() / noiseTexture.Width, 0.5); 
        }

        protected override void OnEntityRemoved(Entity entity, int liveId)
        {
        }

        /// <summary>
        /// Returns the piece in a cell, or null for an empty cell. bail is set only when the cell
        /// is outside the grid, which lets the tracer tell the board's edge from an empty cell.
        /// </summary>
        Entity GetEntityAt(int x, int y, out bool bail)
        {
            bail = false;
            if (x < 0 || y < 0 || x >= this.Grid.Width || y >= this.Grid.Height)
            {
                bail = true;
                return null;
            }

            int index = gridLiveIds[x + y * this.Grid.Width];
            if (index != -1)
            {
                return EntityManager.Main.GetEntityByLiveId(index);
            }

            return null;
        }

        void AssignToGridAndConsiderOverlap(int x, int y, int liveId)
        {
            // The cell is clamped into range, so an off-grid piece never indexes past the row or
            // past the array.
            if (x < 0)
                x = 0;
            else if (x >= Grid.Width)
                x = Grid.Width - 1;

            if (y < 0)
                y = 0;
            else if (y >= Grid.Height)
                y = Grid.Height - 1;

            // An empty cell simply takes the id; a cell that is already filled goes through the
            // overlap rule below.
            int index = x + y * this.Grid.Width;
            if (gridLiveIds[index] == -1)
            {
                gridLiveIds[index] = liveId;
                return;
            }

            // Conflict, check which one is the source (if either)
            EntityManager entityManager = EntityManager.Main;
            Entity stationary = entityManager.GetEntityByLiveId(gridLiveIds[index]);
            Entity laser = entityManager.GetEntityByLiveId(liveId);
            Component stationaryComponent = entityManager.GetComponent(stationary, 22);
            Component laserComponent = entityManager.GetComponent(laser, 22);

            // The incoming piece is checked first, so when both pieces have a type-22 component
            // the incoming one is banned and the resident keeps the cell.
            if (laserComponent != null)
            {
                // flag them as bad
                bannedLiveIds.Add(liveId);
            }
            else if (stationaryComponent != null)
            {
                // flag them as bad
                bannedLiveIds.Add(gridLiveIds[index]);
                // The incoming piece takes over the cell, so later lookups here return it rather
                // than the banned one.
                gridLiveIds[index] = liveId;
            }
            else
                throw new InvalidOperationException("We have a bad level!");
        }

        protected override void OnProcessEntities()
        {
            EntityManager entityManager = EntityManager.Main;

            // The array is reallocated only when the cell count changes; the fill below still
            // clears every cell each frame.
            if (gridLiveIds.Length != this.Grid.Width * this.Grid.Height)
            {
                gridLiveIds = new int[this.Grid.Width * this.Grid.Height];
            }

            for (int i = 0; i < gridLiveIds.Length; i++)
                gridLiveIds[i] = -1;

            laserSourceIndices.Clear();
            bannedLiveIds.Clear();

            for (int i = 0; i < partitionIndex; i++)
            {
                int laserLiveId = slotToLiveId[i];
                Entity laserEntity = entityManager.GetEntityByLiveId(laserLiveId);
                LaserInteractive laserComponent = laserComponents.GetComponentFor(laserEntity);
                Aspect aspectComponent = aspectComponents.GetComponentFor(laserEntity);
                Placement placementComponent = placementComponents.GetComponentFor(laserEntity);

                // Adding 0.5 before the int cast rounds non-negative positions to the nearest
                // cell: 2.6 gives 3 and 2.4 gives 2. Results off the board are clamped onto the
                // border.
                int x = (int)(placementComponent.Position.X + 0.5f);
                int y = (int)(placementComponent.Position.Y + 0.5f);

                if (x < 0)
                    x = 0;
                else if (x >= Grid.Width)
                    x = Grid.Width - 1;

                if (y < 0)
                    y = 0;
                else if (y >= Grid.Height)
                    y = Grid.Height - 1;

                AssignToGridAndConsiderOverlap(x, y, laserLiveId);

                // Pieces with effect None are the beam sources.
                if (laserComponent.LaserEffect == LaserEffect.None)
                {
                    laserSourceIndices.Add(x + y * Grid.Width);
                }
                else if (laserComponent.LaserEffect == LaserEffect.Receptor)
                {
                    // Receptor flags are cleared every frame, so MadeContact reflects only beams
                    // traced in this frame.
                    laserComponent.ResetMadeContact();
                }

                // The tint follows the piece color; banned pieces are overwritten with slate gray
                // at the end.
                aspectComponent.Tint = laserComponent.Color;
            }

            // The segment count and join state restart, so this frame's beams replace last frame's
            // vertices.
            ResetLaserSegments();

            // Process Laser
            foreach (int laserSourceIndex in laserSourceIndices)
            {
                // Recovers the source cell from its flattened index.
                int x1 = laserSourceIndex % Grid.Width;
                int y1 = laserSourceIndex / Grid.Width;

                bool bail;
                Entity laserEntity = GetEntityAt(x1, y1, out bail);
                Placement placementComponent = placementComponents.GetComponentFor(laserEntity);
                // The beam starts moving in the direction given by the source's Placement.
                Point direction = placementComponent.GetOrientationPoint();

                Color color = laserComponents.GetComponentFor(laserEntity).Color;

                bool done = false;

                // Each pass draws one segment from the current cell and steps to the next cell.
                // done starts true, so each piece type must clear it to keep the beam going. A
                // beam back in a cell it already left the same way runs a closed loop of mirrors,
                // which is traced once.
                tracedSteps.Clear();
                // The key packs cell and direction into one int: (cell * 3 + dx + 1) * 3 + dy + 1,
                // where dx+1 and dy+1 lie in 0..2. Cell (2,1) in a 5-wide grid moving (1,0) gives
                // (7*3+2)*3+1 = 70. Add returns false on a repeated key, which ends the loop.
                while (!done && tracedSteps.Add(((x1 + y1 * Grid.Width) * 3 + direction.X + 1) * 3 + direction.Y + 1))
                {
                    done = true;

                    // The segment spans from this cell toward the next. It uses the color from
                    // before this step changes it, lightened 20% toward white, and AddLaserSegment
                    // lightens it again.
                    AddLaserSegment(x1, y1, direction, Color.Lerp(color, Color.White, 0.2f), laserSourceIndex);

                    x1 += direction.X;
                    y1 += direction.Y;

                    // A piece here decides what happens to the beam. Any effect other than the
                    // four handled below, such as another source, leaves done true and stops the
                    // beam.
                    Entity e = GetEntityAt(x1, y1, out bail);
                    if (e != null)
                    {
                        LaserInteractive laserComponent = laserComponents.GetComponentFor(e);
                        Placement laserPlacement = placementComponents.GetComponentFor(e);
                        if (laserComponent.LaserEffect == LaserEffect.Vanish)
                        {
                            // A vanish piece removes each channel it holds at 255: a white beam
                            // through a (255,0,0) piece continues as (0,255,255).
                            if (laserComponent.Color.R == 255)
                                color.R = 0;

                            if (laserComponent.Color.G == 255)
                                color.G = 0;

                            if (laserComponent.Color.B == 255)
                                color.B = 0;

                            // If the color is black, then we stop 
                            if (color == Color.Black)
                            {
                            }
                            else
                            {
                                done = false;
                            }
                        }
                        else if (laserComponent.LaserEffect == LaserEffect.Filter)
                        {
                            Point mirrorDirection = laserComponent.GetOrientationPoint(laserPlacement.IntegerOrientation);

                            // We have to verify we are coming from the correct direction
                            if ((direction.X == 0 && mirrorDirection.X == 0) ||
                                (direction.Y == 0 && mirrorDirection.Y == 0))
                            {
                                if (laserComponent.Color.R == 0)
                                    color.R = 0;

                                if (laserComponent.Color.G == 0)
                                    color.G = 0;

                                if (laserComponent.Color.B == 0)
                                    color.B = 0;
                            }

                            // If the color is black, then we stop 
                            if (color == Color.Black)
                            {
                            }
                            else
                            {
                                done = false;
                            }
                        }
                        else if (laserComponent.LaserEffect == LaserEffect.Receptor)
                        {
                            Point mirrorDirection = laserComponent.GetOrientationPoint(laserPlacement.IntegerOrientation);

                            // If they are opposite directions, then we record it
                            if (Point.Zero == direction.Add(mirrorDirection))
                            {
                                if (color.R == 255)
                                    laserComponent.MadeContactR = true;

                                if (color.G == 255)
                                    laserComponent.MadeContactG = true;

                                if (color.B == 255)
                                    laserComponent.MadeContactB = true;
                            }
                            else
                            {
                                done = false;
                            }
                        }
                        else if (laserComponent.LaserEffect == LaserEffect.Deflector)
                        {
                            // The deflector has two arms: the Placement orientation, and the
                            // LaserInteractive orientation with its offset. A beam arriving
                            // against one arm leaves along the other. With arms (1,0) and (0,1), a
                            // beam moving (-1,0) leaves moving (0,1), and one moving (0,-1) leaves
                            // moving (1,0). Any other approach goes straight through.
                            Point laserDirection = laserPlacement.GetOrientationPoint();
                            Point mirrorDirection = laserComponent.GetOrientationPoint(laserPlacement.IntegerOrientation);

                            // now, we need to know which direction we are coming from 
                            if (laserDirection.Add(direction) == Point.Zero)
                            {
                                // We are in the right spot, so convert ourselves to the new direction for the next pass of the loop
                                direction = mirrorDirection;

                                done = false;
                            }
                            else if (mirrorDirection.Add(direction) == Point.Zero)
                            {
                                // We are in the right spot, so convert ourselves to the new direction for the next pass of the loop
                                direction = laserDirection;

                                done = false;
                            }
                            else
                            {
                                done = false;
                            }
                        }
                    }
                    else
                    {
                        // An empty cell lets the beam continue, unless GetEntityAt reported that
                        // the step left the grid.
                        done = false;

                        if (bail)
                            done = true;
                    }
                }
            }

            // Banned pieces are grayed after all tracing, which overrides the tint set from their
            // color above.
            foreach (int id in bannedLiveIds)
            {
                Aspect aspect = aspectComponents.GetComponentFor(
                    entityManager.GetEntityByLiveId(id));

                if (aspect != null)
                {
                    aspect.Tint = Color.SlateGray;
                }
                
            }
        }

        void ResetLaserSegments()
        {
            // lastLaserIndex -1 matches no source cell, so the first segment of the frame is never
            // joined to an earlier one.
            laserSegmentCount = 0;
            lastLaserIndex = -1;
            lastLaserDirection = Point.Zero;
        }

        /// <summary>
        /// Source cell and direction of the last stored segment, used to detect a turn within the
        /// same beam.
        /// </summary>
        int lastLaserIndex;
        Point lastLaserDirection;

        /// <summary>
        /// Writes one quad into the next free slot of laserVertices and lightens the color another
        /// 25% toward white. Once MaxPrimitives segments are stored, later segments in the frame
        /// are dropped.
        /// </summary>
        void AddLaserSegment(int x1, int y1, Point direction, Color color, int laserIndex)
        {
            color = Color.Lerp(color, Color.White, 0.25f);

            if (this.laserSegmentCount < MaxPrimitives)
            {
                int index = laserSegmentCount * 4;

                // Any direction not matched below, (1,0) included, uses the +X corners.
                int offset = 0;

                if (direction.X == -1)
                    offset = 4;
                else if (direction.Y == -1)
                    offset = 8;
                else if (direction.Y == 1)
                    offset = 12;

                Vector3 position1 = new Vector3(x1, y1, 0);

                laserVertices[index] = new VertexPositionColorTexture(position1 + offsets[offset + 0], color, new Vector2(0.0f, 0.0f));
                laserVertices[index + 1] = new VertexPositionColorTexture(position1 + offsets[offset + 1], color, new Vector2(1.0f, 0.0f));
                laserVertices[index + 2] = new VertexPositionColorTexture(position1 + offsets[offset + 2], color, new Vector2(0.0f, 1.0f));
                laserVertices[index + 3] = new VertexPositionColorTexture(position1 + offsets[offset + 3], color, new Vector2(1.0f, 1.0f));

                this.laserSegmentCount++;

                // Angle and make this model look better
                if (lastLaserIndex == laserIndex && 
                    lastLaserDirection != direction)
                {
                    int index1 = index;
                    int index2 = index - 4 + 1;

                    Vector3 point1 = (laserVertices[index1].Position + laserVertices[index2].Position) * 0.5f;

                    index1 = index + 2;
                    index2 = index - 4 + 3;

                    Vector3 point2 = (laserVertices[index1].Position + laserVertices[index2].Position) * 0.5f;

                    Vector3 pointCenter = (point1 + point2) * 0.5f;

                    Vector3 pointDirection1 = point1 - pointCenter;
                    point1 = pointCenter + pointDirection1 * 1.9f;

                    pointDirection1 = point2 - pointCenter;
                    point2 = pointCenter + pointDirection1 * 1.9f;

                    // Update the previous first and second index

                    index1 = index;
                    index2 = index - 4 + 1;

                    laserVertices[index1].Position = point1;
                    laserVertices[index2].Position = point1;

                    index1 = index + 2;
                    index2 = index - 4 + 3;

                    laserVertices[index1].Position = point2;
                    laserVertices[index2].Position = point2;
                }

                // Updated only when a segment is actually stored.
                lastLaserIndex = laserIndex;
                lastLaserDirection = direction;
            }
        }

        /// <summary>
        /// Scroll value for the shader; Draw advances it by 0.02 per call and wraps it into [0,1),
        /// so it cycles every 50 calls.
        /// </summary>
        float motionOffset = 0;
        /// <summary>
        /// Number of quads currently filled in laserVertices.
        /// </summary>
        int laserSegmentCount = 0;

        public void Draw()
        {
            motionOffset += 0.02f;
            motionOffset = motionOffset % 1;

			if (laserSegmentCount > 0)
			{
                // The noise positions drift only on calls that draw something.
                visualNoisePosition1 += visualNoiseVelocity1;
                visualNoisePosition2 += visualNoiseVelocity2;

				this.laserEffect.Parameters["View"].SetValue(this.camera.View);
                // Y is scaled by camera.Scale * philScale and X by camera.Scale alone.
                this.laserEffect.Parameters["World"].SetValue(Matrix.CreateScale(camera.Scale, camera.Scale * philScale, 1.0f));
				this.laserEffect.Parameters["Projection"].SetValue(this.camera.Projection);
                this.laserEffect.Parameters["NoisePosition1"].SetValue(visualNoisePosition1);
                this.laserEffect.Parameters["NoisePosition2"].SetValue(visualNoisePosition2);
                this.laserEffect.Parameters["MotionOffset"].SetValue(motionOffset);

				// Both texture samplers wrap, so drifting offsets tile the textures. Additive
				// blending makes overlapping beams add up brighter.
				game.GraphicsDevice.SamplerStates[0] = SamplerState.LinearWrap;
                game.GraphicsDevice.SamplerStates[1] = SamplerState.LinearWrap;
                game.GraphicsDevice.BlendState = BlendState.Additive;

				this.laserEffect.CurrentTechnique.Passes[0].Apply();
				// Two triangles per filled quad are drawn, so only this frame's segments appear
				// even though the whole vertex array is passed.
				this.game.GraphicsDevice.DrawUserIndexedPrimitives(PrimitiveType.TriangleList, this.laserVertices, 0, this.laserVertices.Length, this.laserIndices, 0, laserSegmentCount * 2);
			}
        }
    }
}
