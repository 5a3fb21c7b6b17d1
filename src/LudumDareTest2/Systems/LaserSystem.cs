/*
 * Each frame, OnProcessEntities snaps every entity with LaserInteractive, Placement and Aspect
 * onto a cell of Grid. It then traces a beam from each Source, cell by cell, through Vanish,
 * Filter, Receptor and Deflector entities, and stores each step as a quad in a fixed vertex array.
 * Draw renders those quads with the Laser effect, additive blending and scrolling noise, so it
 * shows whatever the last processing pass built. Grid has to be set before processing, because the
 * cell array is sized from it. Entities that lose a cell to an overlapping entity are tinted slate
 * gray.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dalrolor;
using Dalrolor.Core;
using Dalrolor.Core.Components;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;

namespace LudumDareTest2.Systems
{
    class LaserSystem : EntitySystem
    {
        /// <summary>
        /// Cap on beam segments per frame. Each segment takes four vertices and six indices, and
        /// AddLaserSegment drops any segments beyond the cap.
        /// </summary>
        const int MaxPrimitives = 200;

        //Visual
        private Vector2 visualNoiseVelocity1 = new Vector2();
        private Vector2 visualNoiseVelocity2 = new Vector2();
        /// <summary>
        /// The noise positions advance by their velocities on every Draw that has segments, and are
        /// passed to the shader.
        /// </summary>
        private Vector2 visualNoisePosition1 = new Vector2();
        private Vector2 visualNoisePosition2 = new Vector2();
        /// <summary>
        /// Extra vertical stretch applied to the beam quads through the World matrix in Draw.
        /// </summary>
        public static float philScale = 1.25f;
        private Effect laserEffect;

        public LaserSystem(Camera camera, Game game)
            : base(new int[] { ComponentTypeIds.LaserInteractive, ComponentTypeIds.Placement, ComponentTypeIds.Aspect }, null)
        {
            laserComponents = EntityManager.Main.GetComponentManager<LaserInteractive>(ComponentTypeIds.LaserInteractive);
            placementComponents = EntityManager.Main.GetComponentManager<Placement>(ComponentTypeIds.Placement);
            aspectComponents = EntityManager.Main.GetComponentManager<Aspect>(ComponentTypeIds.Aspect);
            this.camera = camera;
            this.game = game;
            laserEffect = game.Content.Load<Effect>("Effects\\Laser");

            Texture2D noise = game.Content.Load<Texture2D>("Textures\\Noise");
            Texture2D motion = game.Content.Load<Texture2D>("Textures\\Motion");
            laserEffect.Parameters["NoiseTexture"].SetValue(noise);
            laserEffect.Parameters["MotionTexture"].SetValue(motion);

            //Indices for primitives
            short x = 0;
            // Quad i uses vertices 4i to 4i+3 as the triangles (0,1,2) and (2,1,3), so quad 1
            // gives 4,5,6,6,5,7. The largest index, 799, fits in a short.
            for (int i = 0; i < MaxPrimitives; i++)
            {
                laserIndices[i * 6] = x;
                laserIndices[i * 6 + 1] = (short)(x + 1);
                laserIndices[i * 6 + 2] = (short)(x + 2);
                laserIndices[i * 6 + 3] = (short)(x + 2);
                laserIndices[i * 6 + 4] = (short)(x + 1);
                laserIndices[i * 6 + 5] = (short)(x + 3);
                x += 4;
            }

            Random r = new Random();
            // Each velocity points where both components are non-negative, since NextDouble
            // returns values in [0,1).
            visualNoiseVelocity1 = new Vector2((float)r.NextDouble(), (float)r.NextDouble());
            visualNoiseVelocity1 = Vector2.Normalize(visualNoiseVelocity1);
            visualNoiseVelocity2 = new Vector2((float)r.NextDouble(), (float)r.NextDouble());
            visualNoiseVelocity2 = Vector2.Normalize(visualNoiseVelocity2);
            // The random term is below 1/noise.Width, so for any texture at least 2 pixels wide
            // Max picks 0.5, and both speeds are 0.5 per Draw.
            visualNoiseVelocity1 *= (float)Math.Max((r.NextDouble() / noise.Width), 0.5);
            visualNoiseVelocity2 *= (float)Math.Max((r.NextDouble() / noise.Width), 0.5);
        }

        /// <summary>
        /// Row-major map from cell to live id, with -1 for an empty cell. It starts with one
        /// element and is resized to the grid in OnProcessEntities.
        /// </summary>
        private int[] gridLiveIds = new int[1];
        /// <summary>
        /// Live ids that lost a cell to another entity this frame; they are tinted at the end of
        /// processing.
        /// </summary>
        private List<int> bannedLiveIds = new List<int>();
        /// <summary>
        /// Only Width and Height are read; cells run from 0 to Width-1 and from 0 to Height-1.
        /// </summary>
        public Rectangle Grid { get; set; }
        /// <summary>
        /// Cell indices, computed as x + y·Width, of every Source found this frame.
        /// </summary>
        private List<int> laserSourceIndices = new List<int>();
        /// <summary>
        /// Keys for the (cell, direction) pairs already traced by the current beam.
        /// </summary>
        private HashSet<int> tracedSteps = new HashSet<int>();
        private Camera camera;
        private Game game;
        private IComponentMapper<Placement> placementComponents;
        private IComponentMapper<Aspect> aspectComponents;
        private IComponentMapper<LaserInteractive> laserComponents;

        protected override void OnEntityRemoved(Entity entity, int liveId)
        {
        }

        /// <summary>
        /// Outside the grid this sets bail and returns null. An empty cell inside the grid returns
        /// null with bail false, which lets the beam continue.
        /// </summary>
        private Entity GetEntityAt(int x, int y, out bool bail)
        {
            bail = false;
            if (x < 0 || y < 0 || x >= Grid.Width || y >= Grid.Height)
            {
                bail = true;
                return null;
            }
            int liveId = gridLiveIds[x + y * Grid.Width];
            if (liveId != -1)
            {
                return EntityManager.Main.GetEntityByLiveId(liveId);
            }
            return null;
        }

        /// <summary>
        /// When two entities claim one cell, the one with MouseInput gives way. A new entity with
        /// MouseInput is banned and the cell keeps the old one; otherwise, an old entity with
        /// MouseInput is banned and replaced. If neither has MouseInput, the first entity keeps the
        /// cell and nothing is banned.
        /// </summary>
        private void AssignToGridAndConsiderOverlap(int x, int y, int liveId)
        {
            //Corners 'snap' onto the nearest grid point
            if (x < 0)
                x = 0;
            else if (x >= Grid.Width)
                x = Grid.Width - 1;
            if (y < 0)
                y = 0;
            else if (y >= Grid.Height)
                y = Grid.Height - 1;

            int index = x + y * Grid.Width;
            EntityManager em = EntityManager.Main;
            if (gridLiveIds[index] == -1) //Any free spaces are filled in first
            {
                gridLiveIds[index] = liveId;
            }
            else //Bail if two objects overlap
            {
                Entity lastEntity = em.GetEntityByLiveId(gridLiveIds[index]);
                Entity newEntity = em.GetEntityByLiveId(liveId);

                Component lastPlayer = em.GetComponent(lastEntity, ComponentTypeIds.MouseInput);
                Component newPlayer = em.GetComponent(newEntity, ComponentTypeIds.MouseInput);
                if (newPlayer != null)
                {
                    bannedLiveIds.Add(liveId); //New player ignore newEntity
                }
                else if (lastPlayer != null) //Ignore last entity, replace with newEntity
                {
                    bannedLiveIds.Add(gridLiveIds[index]);
                    gridLiveIds[index] = liveId;
                }
            }//End of overlap consideration
        }

        protected override void OnProcessEntities()
        {
            // The array is reallocated only when the grid size changes. Every cell is cleared to
            // -1 each frame, so no id from the last frame survives.
            if (gridLiveIds.Length != Grid.Width * Grid.Height)
            {
                gridLiveIds = new int[Grid.Width * Grid.Height];
            }
            for (int i = 0; i < gridLiveIds.Length; i++)
            {
                gridLiveIds[i] = -1;
            }
            laserSourceIndices.Clear();
            bannedLiveIds.Clear();

            EntityManager em = EntityManager.Main;
            //Rasterise (force LaserInteractive to grid, while considering 
            // duplicate squares)
            for (int i = 0; i < partitionIndex; i++)
            {
                int liveId = slotToLiveId[i];
                Entity entity = em.GetEntityByLiveId(liveId);
                LaserInteractive laser = laserComponents.GetComponentFor(entity);
                Aspect aspect = aspectComponents.GetComponentFor(entity);
                Placement placement = placementComponents.GetComponentFor(entity);
                // Adding 0.5 before truncating rounds to the nearest cell: 2.6 gives 3 and 2.4
                // gives 2. Truncation goes toward zero, so -0.7 gives 0.
                int x = (int)(placement.Position.X + 0.5f);
                int y = (int)(placement.Position.Y + 0.5f);
                //Corners 'snap' onto the nearest grid point
                if (x < 0)
                    x = 0;
                else if (x >= Grid.Width)
                    x = Grid.Width - 1;
                if (y < 0)
                    y = 0;
                else if (y >= Grid.Height)
                    y = Grid.Height - 1;

                AssignToGridAndConsiderOverlap(x, y, liveId);

                if (laser.LaserEffect == LaserEffect.Source)
                {
                    laserSourceIndices.Add(x + y * Grid.Width);
                }
                else if (laser.LaserEffect == LaserEffect.Receptor)
                {
                    // Receptor contacts are cleared before tracing, so they reflect only this
                    // frame's beams.
                    laser.ResetMadeContact();
                }
                // The tint is reset to the laser colour each frame. This undoes last frame's slate
                // gray unless the entity is banned again below.
                aspect.Tint = laser.Color;
            }

            //For lasers, raycast for segments
            ResetLaserSegments();
            int xInitial;
            int yInitial;
            bool bail;
            foreach (int laserSourceIndex in laserSourceIndices)
            {
                // Decodes the cell index; with Width 10, index 23 gives x 3 and y 2.
                xInitial = laserSourceIndex % Grid.Width;
                yInitial = laserSourceIndex / Grid.Width;
                Entity prevEntity = GetEntityAt(xInitial, yInitial, out bail);
                Placement placement = placementComponents.GetComponentFor(prevEntity);
                // The beam leaves along the source's own facing.
                Point direction = placement.GetOrientationPoint();
                Color laserColor = laserComponents.GetComponentFor(prevEntity).Color;
                bool done = false;
                // A beam back in a cell it already left the same way runs a closed loop of
                // mirrors, which is traced once.
                tracedSteps.Clear();
                // The key is (cell·3 + dx+1)·3 + dy+1, which is unique because dx and dy lie in
                // -1..1. Cell 23 heading (1,0) gives 71·3+1 = 214. Add returns false for a
                // repeated key, which ends the loop.
                while (!done && tracedSteps.Add(((xInitial + yInitial * Grid.Width) * 3 + direction.X + 1) * 3 + direction.Y + 1))
                {
                    // Each step assumes the beam stops, and only the cases below that let it pass
                    // clear done. An occupied cell with any other effect, such as another Source,
                    // therefore ends the beam there.
                    done = true;
                    // The segment covers the cell being left and is drawn 20% toward white.
                    // laserColor itself keeps its channels for the tests below.
                    AddLaserSegment(xInitial, yInitial,
                        direction, Color.Lerp(laserColor, Color.White, 0.2f), laserSourceIndex);
                    xInitial += direction.X;
                    yInitial += direction.Y;
                    Entity entity = GetEntityAt(xInitial, yInitial, out bail);
                    if (entity != null)
                    {
                        LaserInteractive intr = laserComponents.GetComponentFor(entity);
                        placement = placementComponents.GetComponentFor(entity);
                        // Vanish removes each channel that is full in its own colour, so a white
                        // beam through a red one continues as (0,255,255). A beam left black
                        // stops.
                        if (intr.LaserEffect == LaserEffect.Vanish)
                        {
                            if (intr.Color.R == 255)
                                laserColor.R = 0;
                            if (intr.Color.G == 255)
                                laserColor.G = 0;
                            if (intr.Color.B == 255)
                                laserColor.B = 0;

                            if (laserColor != Color.Black)
                            {
                                done = false;
                            }
                        }
                        else if (intr.LaserEffect == LaserEffect.Filter)
                        {
                            Point sideDirection = intr.GetOrientationPoint(placement.IntegerOrientation);
                            // The filter acts only when the beam runs along the same axis as the
                            // filter's side direction; a beam crossing that axis keeps its colour.
                            // A yellow (255,255,0) beam along a red filter's axis leaves as red.
                            if ((direction.X == 0 && sideDirection.X == 0) ||
                                (direction.Y == 0 && sideDirection.Y == 0))
                            {
                                if (intr.Color.R == 0)
                                    laserColor.R = 0;
                                if (intr.Color.G == 0)
                                    laserColor.G = 0;
                                if (intr.Color.B == 0)
                                    laserColor.B = 0;
                            }

                            if (laserColor != Color.Black)
                            {
                                done = false;
                            }
                        }
                        else if (intr.LaserEffect == LaserEffect.Receptor)
                        {
                            Point sideDirection = intr.GetOrientationPoint(placement.IntegerOrientation);
                            // Contact needs the beam to travel exactly opposite the receptor's
                            // side direction. The receptor then records each full channel, and the
                            // beam stops there. From any other direction, the beam passes through.
                            if (Point.Zero == sideDirection.Add(direction))
                            {
                                if (laserColor.R == 255)
                                    intr.MadeContactR = true;
                                if (laserColor.G == 255)
                                    intr.MadeContactG = true;
                                if (laserColor.B == 255)
                                    intr.MadeContactB = true;
                            }
                            else
                            {
                                done = false;
                            }
                        }
                        else if (intr.LaserEffect == LaserEffect.Deflector)
                        {
                            Point placementDirection = placement.GetOrientationPoint();
                            Point sideDirection = intr.GetOrientationPoint(placement.IntegerOrientation);
                            // A beam arriving against the facing leaves along the side direction,
                            // and one arriving against the side leaves along the facing. With
                            // facing (1,0) and side (0,1), a (-1,0) beam turns to (0,1). Any other
                            // approach goes straight through.
                            if (placementDirection.Add(direction) == Point.Zero)
                            {
                                direction = sideDirection;
                                done = false;
                            }
                            else if (sideDirection.Add(direction) == Point.Zero)
                            {
                                direction = placementDirection;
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
                        {
                            done = true;
                        }
                    }
                }//End of raycast
            }//End of per laser

            //Display failure
            foreach (int liveId in bannedLiveIds)
            {
                // Tinting here, after the rasterise pass, lets slate gray override the colour set
                // there for this frame.
                Aspect aspect = aspectComponents.GetComponentFor(em.GetEntityByLiveId(liveId));
                if (aspect != null)
                {
                    aspect.Tint = Color.SlateGray;
                }
            }
        }

        //Laser rendering
        float motionOffset = 0;

        /// <summary>
        /// Four groups of four corner offsets from a cell's origin, chosen by direction: group 0
        /// for +X, 4 for -X, 8 for -Y and 12 for +Y. Each quad is one cell wide and runs from the
        /// middle of the cell to the middle of the next cell along the beam. Corners are listed in
        /// the order of the texture coordinates (0,0), (1,0), (0,1), (1,1).
        /// </summary>
        private Vector3[] offsets = new Vector3[]
        {
            new Vector3(0.5f, 0, 0), 
            new Vector3(1.5f, 0, 0), 
            new Vector3(0.5f, 1, 0), 
            new Vector3(1.5f, 1, 0), 

            new Vector3(0.5f, 1, 0), new Vector3(-0.5f, 1, 0), new Vector3(0.5f, 0, 0), 
            new Vector3(-0.5f, 0, 0), 

            new Vector3(0, 0.5f, 0), new Vector3(0, -0.5f, 0), new Vector3(1, 0.5f, 0), 
            new Vector3(1, -0.5f, 0), 

            new Vector3(1, 0.5f, 0), new Vector3(1, 1.5f, 0), new Vector3(0, 0.5f, 0), 
            new Vector3(0, 1.5f, 0), 
        };
        /// <summary>
        /// Source index and direction of the previous segment, used to join corners when a beam
        /// turns. lastLaserIndex is -1 after a reset, so the first segment never joins.
        /// </summary>
        private int lastLaserIndex = 0;
        private Point lastLaserDirection = Point.Zero;

        private VertexPositionColorTexture[] laserVertices = new VertexPositionColorTexture[MaxPrimitives * 4];
        private int laserSegmentCount = 0;

        private short[] laserIndices = new short[MaxPrimitives * 6];

        private void ResetLaserSegments()
        {
            laserSegmentCount = 0;
            lastLaserIndex = -1;
            lastLaserDirection = Point.Zero;
        }
        /// <summary>
        /// Lightens the colour a further 25% toward white, picks an offset group, and writes one
        /// quad at slot laserSegmentCount. A direction that matches none of -X, -Y or +Y uses the
        /// +X group.
        /// </summary>
        private void AddLaserSegment(int x1, int y1, Point direction, Color color, int laserIndex)
        {
            color = Color.Lerp(color, Color.White, 0.25f);
            if (laserSegmentCount >= MaxPrimitives)
            {
                return;
            }

            int vi = laserSegmentCount * 4;
            int offsetIndex = 0;
            if (direction.X == -1)
            {
                offsetIndex = 4;
            }
            else if (direction.Y == -1)
            {
                offsetIndex = 8;
            }
            else if (direction.Y == 1)
            {
                offsetIndex = 12;
            }

            Vector3 position = new Vector3(x1, y1, 0);
            laserVertices[vi] = new VertexPositionColorTexture(
                position + offsets[offsetIndex],
                color,
                new Vector2(0, 0));
            laserVertices[vi + 1] = new VertexPositionColorTexture(
                position + offsets[1 + offsetIndex],
                color, new Vector2(1, 0));
            laserVertices[vi + 2] = new VertexPositionColorTexture(
                position + offsets[2 + offsetIndex],
                color, new Vector2(0, 1));
            laserVertices[vi + 3] = new VertexPositionColorTexture(
                position + offsets[3 + offsetIndex],
                color, new Vector2(1, 1));


            laserSegmentCount++;

            //If we are dealing with different directions, 
            //just draw a more sophisticated render..
            //The pain.
            if (lastLaserIndex == laserIndex && lastLaserDirection != direction)
            {
                // On a turn within one beam, the new quad's first and third corners are joined to
                // the previous quad's second and fourth corners. Each pair moves to its midpoint,
                // pushed out to 1.9 times its distance from the centre of both pairs. For a +X
                // segment at (0,0) followed by +Y at (1,0), the midpoints are (1.75,0.25) and
                // (1.25,0.75) and the centre is (1.5,0.5), giving joined corners (1.975,0.025) and
                // (1.025,0.975).
                int _TL = vi; int _TR = vi - 4 + 1;
                Vector3 center1 = (laserVertices[_TL].Position + laserVertices[_TR].Position) * 0.5f;

                int _BL = vi + 2; int _BR = vi - 4 + 3;
                Vector3 center2 = (laserVertices[_BL].Position + laserVertices[_BR].Position) * 0.5f;
                Vector3 averageCenter = (center1 + center2) * 0.5f;

                Vector3 diff = center1 - averageCenter;
                center1 = averageCenter + diff * 1.9f;

                diff = center2 - averageCenter;
                center2 = averageCenter + diff * 1.9f;

                laserVertices[_TL].Position = center1;
                laserVertices[_TR].Position = center1;
                laserVertices[_BL].Position = center2;
                laserVertices[_BR].Position = center2;
            }

            lastLaserIndex = laserIndex;
            lastLaserDirection = direction;
        }
        public void Draw()
        {
            // The shader motion offset steps 0.02 per Draw and wraps into [0,1), completing one
            // cycle every 50 calls.
            motionOffset += 0.02f;
            motionOffset %= 1;
            if (laserSegmentCount > 0)
            {
                visualNoisePosition1 += visualNoiseVelocity1;
                visualNoisePosition2 += visualNoiseVelocity2;

                laserEffect.Parameters["View"].SetValue(camera.View);
                // World scales x by camera.Scale and y by camera.Scale times philScale.
                laserEffect.Parameters["World"].SetValue(
                    Matrix.CreateScale(camera.Scale, camera.Scale * philScale, 1));
                laserEffect.Parameters["Projection"].SetValue(camera.Projection);
                laserEffect.Parameters["NoisePosition1"].SetValue(visualNoisePosition1);
                laserEffect.Parameters["NoisePosition2"].SetValue(visualNoisePosition2);
                laserEffect.Parameters["MotionOffset"].SetValue(motionOffset);
                // Wrapping samplers let the noise and motion textures repeat as their offsets keep
                // growing. Additive blending makes crossing beams brighten.
                game.GraphicsDevice.SamplerStates[0] = SamplerState.LinearWrap;
                game.GraphicsDevice.SamplerStates[1] = SamplerState.LinearWrap;
                game.GraphicsDevice.BlendState = BlendState.Additive;

                laserEffect.CurrentTechnique.Passes[0].Apply();
                // Each segment is two triangles. Only the first laserSegmentCount quads are
                // indexed, even though the whole vertex array is passed.
                game.GraphicsDevice.DrawUserIndexedPrimitives(PrimitiveType.TriangleList,
                    laserVertices, 0, laserVertices.Length, laserIndices, 0, laserSegmentCount * 2);
            }
        }
    }
}
