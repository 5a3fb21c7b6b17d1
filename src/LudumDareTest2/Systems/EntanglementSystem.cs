/*
 * Keeps entangled pieces in step. An EntanglementOriginator message marks one entity and one
 * property as the driver of its link; each frame OnProcessEntities copies that entity's
 * orientation or position onto its partner, mirroring across Grid when flipped, then collects both
 * ends of every position and orientation link. Draw turns the collected links into textured quads
 * whose Phase parameter advances each call. Grid, set by LevelLoader, supplies the width and
 * height used for mirroring.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Dalrolor;
using Dalrolor.Core;
using Dalrolor.Core.Components;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using LudumDareTest2;

namespace LudumDareTest2.Systems
{
    class EntanglementSystem : EntitySystem
    {
        public Rectangle Grid { get; set; }

        private IComponentMapper<Placement> placementComponents;
        private IComponentMapper<Entanglement> entanglementComponents;

        public EntanglementSystem(Camera camera, ContentManager content, Game game)
            : base(new int[] { ComponentTypeIds.Placement, ComponentTypeIds.Entanglement }, new Message[] { Message.EntanglementOriginator })
        {
            this.camera = camera;
            this.game = game;
            entanglementEffect = content.Load<Effect>("Effects\\Entanglement");
            // One quad of four vertices and six indices per drawn link, as in LaserSystem.
            laserVertices = new VertexPositionColorTexture[MaxPrimitives * 4];
            laserIndices = new short[MaxPrimitives * 6];
            for (int i = 0; i < MaxPrimitives; i++)
            {
                // Quad k uses vertices 4k to 4k+3, laid out as a+o, b+o, a-o, b-o, and split into
                // triangles (0,1,2) and (2,1,3).
                laserIndices[i * 6] = (short)(i * 4);
                laserIndices[i * 6 + 1] = (short)(i * 4 + 1);
                laserIndices[i * 6 + 2] = (short)(i * 4 + 2);
                laserIndices[i * 6 + 3] = (short)(i * 4 + 2);
                laserIndices[i * 6 + 4] = (short)(i * 4 + 1);
                laserIndices[i * 6 + 5] = (short)(i * 4 + 3);
            }
            placementComponents = EntityManager.Main.GetComponentManager<Placement>(ComponentTypeIds.Placement);
            entanglementComponents = EntityManager.Main.GetComponentManager<Entanglement>(ComponentTypeIds.Entanglement);
            originators = new EntangledProperties[EntityManager.MaxEntities];
            linkPoints = new List<Vector2>();
            linkProperties = new List<EntangledProperties>();
        }

        /// <summary>
        /// Indexed by live id: the property each entity currently drives, None when it drives
        /// nothing.
        /// </summary>
        EntangledProperties[] originators;
        private List<Vector2> linkPoints;
        private List<EntangledProperties> linkProperties;

        /// <summary>
        /// Picks the partner id for one property: Orientation alone gives the orientation partner,
        /// any value with a position bit gives the position partner, and All or other values throw.
        /// </summary>
        private int GetUniqueIdOfPair(EntangledProperties entangledProperties, Entanglement entanglement)
        {
            if (entangledProperties == EntangledProperties.All)
                throw new ArgumentException("Not possible... can only originate one.");

            int uniqueId;
            if (entangledProperties == EntangledProperties.Orientation)
                uniqueId = entanglement.UniqueIdOfPairOrientation;
            else if ((entangledProperties & EntangledProperties.Position) != 0)
                uniqueId = entanglement.UniqueIdOfPairPosition;
            else
                throw new InvalidOperationException("Unknown entanglement");
            return uniqueId;
        }

        /// <summary>
        /// The link lists are rebuilt from scratch each call, so Draw shows the links from the
        /// latest processing pass.
        /// </summary>
        protected override void OnProcessEntities()
        {
            linkPoints.Clear();
            linkProperties.Clear();
            EntityManager entityManager = EntityManager.Main;

            // Walks the slots from 0 to partitionIndex, each mapped to an entity's live id.
            for (int i=0;i<this.partitionIndex;i++)
            {
                int liveId = slotToLiveId[i];
                Entity entity = entityManager.GetEntityByLiveId(liveId);

                Entanglement entanglement = entanglementComponents.GetComponentFor(entity);
                Placement placement1 = placementComponents.GetComponentFor(entity);

                // Only an originating entity pushes its values; the partner is overwritten, never
                // read back.
                if (originators[liveId] != EntangledProperties.None)
                {
                    // update the other one to match this one...
                    int uniqueIdOfPair = GetUniqueIdOfPair(originators[liveId], entanglement);
                    Entity entity2 = entityManager.GetEntityByUniqueId(uniqueIdOfPair);

                    Placement placement2 = placementComponents.GetComponentFor(entity2);
                    // Nothing is copied if either end lacks a Placement.
                    if (placement2 != null && placement1 != null)
                    {
                        if (entanglement.EntangledProperties.HasFlag(EntangledProperties.Orientation) && originators[liveId].HasFlag(EntangledProperties.Orientation))
                        {
                            // Angles are in degrees and not wrapped: an originator at 270 with
                            // offset 1 sets the partner to 360.
                            placement2.OrientationAngle = placement1.OrientationAngle + (entanglement.RotationEntanglement * 90);
                        }
                        if ((entanglement.EntangledProperties & EntangledProperties.Position) != 0 && originators[liveId].HasFlag(EntangledProperties.Position))
                        {
                            Vector3 pos = placement1.Position;

                            // Starting from the partner's own position keeps any axis that is not
                            // linked unchanged.
                            Vector3 targetPos = placement2.Position;

                            if (entanglement.EntangledProperties.HasFlag(EntangledProperties.XPosition))
                            {
                                if (entanglement.PositionHFlip)
                                {
                                    // Mirroring maps x to width-1-x: on a 10-wide grid, x 2 sets
                                    // the partner to 7.
                                    targetPos.X = (this.Grid.Width - 1) - pos.X;
                                }
                                else
                                {
                                    targetPos.X = pos.X;
                                }
                            }
                            if (entanglement.EntangledProperties.HasFlag(EntangledProperties.YPosition))
                            {
                                if (entanglement.PositionVFlip)
                                {
                                    // The same mirror on rows: on a 6-high grid, y 0 sets the
                                    // partner to 5.
                                    targetPos.Y = (this.Grid.Height - 1) - pos.Y;
                                }
                                else
                                {
                                    targetPos.Y = pos.Y;
                                }
                            }
                            placement2.Position = targetPos;

                        }
                    }
                }

                // Links are collected from every entity, not just originators, so each pair is
                // added once from each end.
                int otherUniqueIdPos = GetUniqueIdOfPair(EntangledProperties.Position, entanglement);
                // -1 means no partner of that kind.
                if (otherUniqueIdPos != -1)
                {
                    Entity otherEntity = entityManager.GetEntityByUniqueId(otherUniqueIdPos);
                    Placement otherPlacement = placementComponents.GetComponentFor(otherEntity);
                    linkPoints.Add(placement1.Position.XY());
                    linkPoints.Add(otherPlacement.Position.XY());
                    // The property is stored once per point so linkProperties stays aligned with
                    // linkPoints; Draw reads it at the first point of each pair.
                    linkProperties.Add(EntangledProperties.Position);
                    linkProperties.Add(EntangledProperties.Position);
                }
                int otherUniqueIdOrient = GetUniqueIdOfPair(EntangledProperties.Orientation, entanglement);
                if (otherUniqueIdOrient != -1)
                {
                    Entity otherEntity = entityManager.GetEntityByUniqueId(otherUniqueIdOrient);
                    Placement otherPlacement = placementComponents.GetComponentFor(otherEntity);
                    linkPoints.Add(placement1.Position.XY());
                    linkPoints.Add(otherPlacement.Position.XY());
                    linkProperties.Add(EntangledProperties.Orientation);
                    linkProperties.Add(EntangledProperties.Orientation);
                }

            }
        }

        protected override void OnEntityAdded(Entity entity, int liveId)
        {
            // Clearing on add and remove keeps a reused live id from inheriting an old driver.
            originators[liveId] = EntangledProperties.None;
            base.OnEntityAdded(entity, liveId);
        }

        protected override void OnEntityRemoved(Entity entity, int liveId)
        {
            originators[liveId] = EntangledProperties.None;
            base.OnEntityRemoved(entity, liveId);
        }

        static Vector2 standardOffset = new Vector2(0.5F, 0.5F);

        protected override int OnHandleMessage(Entity target, Message message, ref MessageData data, object sender)
        {
            int returnValue = 0;

            switch(message)
            {
                case Message.EntanglementOriginator:
                    {
                        // The property to originate arrives as an int in data.Int32; All is
                        // rejected since one entity drives one link.
                        EntangledProperties property = (EntangledProperties)data.Int32;
                        if (property == EntangledProperties.All)
                            throw new ArgumentException("Can only entangle one");

                        // Cleared first, so a property this entity lacks leaves it driving
                        // nothing.
                        originators[target.LiveId] = EntangledProperties.None;

                        // An entity with no Entanglement component ends up driving nothing.
                        Entanglement entanglement = entanglementComponents.GetComponentFor(target);
                        if (entanglement != null)
                        {
                            if ((entanglement.EntangledProperties & property) != 0)
                            {
                                originators[target.LiveId] = property;
                            }
                            // Clears the partner of every link this entity has, even when property
                            // names a different link, so only one end of each pair is ever active.
                            if ((entanglement.EntangledProperties & EntangledProperties.Position) != 0)
                            {
                                Entity otherEntity = EntityManager.Main.GetEntityByUniqueId(entanglement.UniqueIdOfPairPosition);
                                originators[otherEntity.LiveId] = EntangledProperties.None;
                            }
                            if ((entanglement.EntangledProperties & EntangledProperties.Orientation) != 0)
                            {
                                Entity otherEntity = EntityManager.Main.GetEntityByUniqueId(entanglement.UniqueIdOfPairOrientation);
                                originators[otherEntity.LiveId] = EntangledProperties.None;
                            }
                        }
                        // Marks the message handled; the return value is always 0.
                        data.Handled = true;
                    }
                    break;
            }
            return returnValue;
        }

        /// <summary>
        /// At most this many links fit in the vertex and index arrays.
        /// </summary>
        private const int MaxPrimitives = 100;
        /// <summary>
        /// Beam width in world units; each side of the segment gets half.
        /// </summary>
        private const float EffectWidth = 0.4F;
        private Effect entanglementEffect;
        private Camera camera;
        private Game game;
        private float phase;
        public void Draw()
        {
            // Phase steps 0.22 per call and wraps at 2π, so the animation speed depends on how
            // often Draw is called.
            phase += 0.22F;
            phase = phase % MathHelper.TwoPi;

            if (linkPoints.Count > 0)
            {
                entanglementEffect.Parameters["View"].SetValue(this.camera.View);
                // Scales world units by the camera scale, with Y also multiplied by
                // LaserSystem.philScale.
                entanglementEffect.Parameters["World"].SetValue(Matrix.CreateScale(this.camera.Scale, this.camera.Scale * LaserSystem.philScale, 1));

                entanglementEffect.Parameters["Projection"].SetValue(this.camera.Projection);
                entanglementEffect.Parameters["Phase"].SetValue(phase);
                entanglementEffect.CurrentTechnique.Passes[0].Apply();

                for (int i=0;i<this.linkPoints.Count;i+=2)
                {
                    // Shifts each endpoint by half a cell on both axes, e.g. cell (2, 3) becomes
                    // (2.5, 3.5).
                    Vector2 a = this.linkPoints[i] + standardOffset;
                    Vector2 b = this.linkPoints[i+1] + standardOffset;
                    Vector2 vec = b - a;
                    float distance = vec.Length();
                    // This is the perpendicular to the segment, half the beam width long. A
                    // zero-length segment, where both pieces share a cell, has none and draws
                    // nothing.
                    Vector2 ortho = distance > 0 ? Vector2.Normalize(new Vector2(vec.Y, -vec.X)) * EffectWidth * .5f : Vector2.Zero;

                    // Orientation links are drawn in this colour and position links in goldenrod.
                    Color color = new Color(32, 218, 165);
                    EntangledProperties property = this.linkProperties[i];
                    // The texture's U coordinate runs from 0 to distance * repeatRate and
                    // LinearWrap repeats it: a 4-cell link at 0.5 shows the texture twice.
                    float repeatRate = 0.5F;
                    if ((property & EntangledProperties.Position) != 0)
                    {
                        if ((property & EntangledProperties.Orientation) != 0)
                        {
                            repeatRate = 0.71F;
                            color = new Color(218, 218, 165);
                        }
                        else
                        {
                            color = Color.Goldenrod;
                        }
                    }

                    // Point i starts link i/2, whose four vertices begin at i*2, e.g. the third
                    // link (i 4) fills vertices 8 to 11.
                    int index = i * 2;
                    this.laserVertices[index] = new VertexPositionColorTexture(new Vector3(a + ortho, 0), color, new Vector2( 0, 0));
                    this.laserVertices[index + 1] = new VertexPositionColorTexture(new Vector3(b + ortho, 0), color, new Vector2( distance * repeatRate, 0));
                    this.laserVertices[index + 2] = new VertexPositionColorTexture(new Vector3(a - ortho, 0), color, new Vector2( 0, 1));
                    this.laserVertices[index + 3] = new VertexPositionColorTexture(new Vector3(b - ortho, 0), color, new Vector2( distance * repeatRate, 1));
                }
                game.GraphicsDevice.SamplerStates[0] = SamplerState.LinearWrap;
                // linkPoints.Count equals two triangles per link, which is the primitive count
                // this call expects.
                game.GraphicsDevice.DrawUserIndexedPrimitives(PrimitiveType.TriangleList, laserVertices, 0, laserVertices.Length, laserIndices, 0, this.linkPoints.Count);
            }
        }

        private VertexPositionColorTexture[] laserVertices;
        private int laserSegmentCount;
        private short[] laserIndices;
    }
}
