/*
 * Keeps paired grid entities in step and draws the links between them. On each pass, any entity
 * marked as an originator copies its orientation, or its X and Y position with optional mirroring
 * across Grid, onto its partner, which it finds by unique id. The EntanglementOriginator message
 * picks the originator for a kind and clears the partner's mark, so only one side of a pair drives
 * at a time. The same pass collects link endpoints into linkPoints and linkProperties. Draw then
 * turns each link into a textured quad of two triangles rendered with the entanglement effect.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Dalrolor;
using Dalrolor.Core;
using Dalrolor.Core.Components;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace LudumDareTest2.Systems
{
    class EntanglementSystem : EntitySystem
    {
        private Effect entanglementEffect;
        private Camera camera;
        private Game game;

        private IComponentMapper<Placement> placementComponents;
        private IComponentMapper<Entanglement> entanglementComponents;

        /// <summary>
        /// Map bounds in cells, set by LevelLoader; Width and Height are the extents used when a
        /// position is mirrored.
        /// </summary>
        Rectangle grid;
        public Rectangle Grid
        {
            get { return grid; }
            set { grid = value; }
        }

        //tells which pair in an entangled group is the one we want to use to derive the values for the whole group
        private EntangledProperties[] originators;


        /// <summary>
        /// Endpoints are stored in pairs, and linkProperties holds the property kind at the same
        /// indices.
        /// </summary>
        private List<Vector2> linkPoints;
        private List<EntangledProperties> linkProperties;
        /// <summary>
        /// Draw fills four vertices per link, two along each long edge of its quad.
        /// </summary>
        VertexPositionColorTexture[] laserVertices;
        private const int MaxPrimitives = 100;
        int laserSegmentCount = 0;
        private const float EffectWidth = 0.40f;
        short[] laserIndices;

        /// <summary>
        /// Moves a point from a cell's integer corner to the cell's centre; cell (3, 2) is drawn
        /// from (3.5, 2.5).
        /// </summary>
        private static Vector2 standardOffset = new Vector2(0.5f, 0.5f);

        /// <summary>
        /// Picks the partner id for one kind of entanglement: exactly Orientation gives the
        /// orientation partner, and any position bit gives the position partner. Unset ids are -1,
        /// so callers compare against -1 to see whether a link exists.
        /// </summary>
        int GetUniqueIdOfPair(EntangledProperties entangledProperties, Entanglement entanglement)
        {
            if(entangledProperties == EntangledProperties.All)
            {
                throw new ArgumentException("Not possible... can only originate one.");//I suppose we could allow this and make them all do the same thing.
            }

            int result;
            if(entangledProperties == EntangledProperties.Orientation)//must use == not & cause otherwise entitytype can mess up
            {
                result = entanglement.UniqueIdOfPairOrientation;
            }
            else if ((entangledProperties & EntangledProperties.Position) != 0)//must use not == .. because we might be position x and also want position y
            {
                result = entanglement.UniqueIdOfPairPosition;
            }
            else
            {
                throw new InvalidOperationException("Unknown entanglement");
            }
            return result;
        }

        /// <summary>
        /// The originators array is indexed by live id, so i below is the live id read from the
        /// slot, not the slot number.
        /// </summary>
        protected override void OnProcessEntities()
        {
            linkPoints.Clear();
            linkProperties.Clear();

            EntityManager entityManager = EntityManager.Main;
            for (int partitionIIndex = 0; partitionIIndex < this.partitionIndex; partitionIIndex++)
            {
                int i = slotToLiveId[partitionIIndex];
                Entity entity = entityManager.GetEntityByLiveId(i);

                Entanglement entanglement = entanglementComponents.GetComponentFor(entity);
                Placement placement = placementComponents.GetComponentFor(entity);


                //if we're the originator, update the pair
                #region 

                if (originators[i] != EntangledProperties.None)
                {
                    //update their properties to ours
                    int ownerUniqueId = GetUniqueIdOfPair(originators[i], entanglement);
                    Entity entityB = entityManager.GetEntityByUniqueId(ownerUniqueId);

                    Placement placementB = placementComponents.GetComponentFor(entityB);

                    // Nothing is copied if either end lacks a Placement.
                    if (placementB != null && placement != null)
                    {

                        if ((entanglement.EntangledProperties & EntangledProperties.Orientation) == EntangledProperties.Orientation)
                        {
                            if ((originators[i] & EntangledProperties.Orientation) == EntangledProperties.Orientation)
                            {
                                // The partner's angle is this angle plus the stored quarter turns.
                                // With RotationEntanglement 1 and this entity at 90 degrees the
                                // partner goes to 180, and because the loader gives the partner
                                // -1, the relation holds whichever side drives.
                                placementB.OrientationAngle = placement.OrientationAngle + entanglement.RotationEntanglement * 90;
                            }
                        }
                        if ((entanglement.EntangledProperties & EntangledProperties.Position) != 0)
                        {
                            // The originator kind must carry both position bits. Which axes are
                            // then copied depends on this entanglement's own X and Y flags.
                            if ((originators[i] & EntangledProperties.Position) == EntangledProperties.Position)
                            {
                                Vector3 positionSelf = placement.Position;
                                Vector3 positionOther = placementB.Position;

                                if ((entanglement.EntangledProperties & EntangledProperties.XPosition) == EntangledProperties.XPosition)
                                {
                                    if (entanglement.PositionHFlip)
                                    {
                                        // Mirrors across the grid: with Width 10, X 2 maps to 7
                                        // and X 7 maps back to 2.
                                        positionOther.X = grid.Width - 1 - positionSelf.X;
                                    }
                                    else
                                    {
                                        positionOther.X = positionSelf.X;
                                    }
                                }
                                if ((entanglement.EntangledProperties & EntangledProperties.YPosition) == EntangledProperties.YPosition)
                                {
                                    if (entanglement.PositionVFlip)
                                    {
                                        positionOther.Y = grid.Height - 1 - positionSelf.Y;
                                    }
                                    else
                                    {
                                        positionOther.Y = positionSelf.Y;
                                    }
                                }

                                // Vector3 is a value type, so the edited copy has to be written
                                // back for the partner to move.
                                placementB.Position = positionOther;
                            }
                        }
                    }
                }
                #endregion					

                //collects linkages to draw
                int positionEntanglementUniqueId = GetUniqueIdOfPair(EntangledProperties.Position, entanglement);

                // Links are collected for every entity that has a partner, whether it is an
                // originator or not. Both members store each other's id, so each link is gathered
                // from both ends.
                if (positionEntanglementUniqueId != -1)
                {
                    Entity entityBeingMirrored = entityManager.GetEntityByUniqueId(positionEntanglementUniqueId);
                    Placement placementOfMirrored = placementComponents.GetComponentFor(entityBeingMirrored);


                    linkPoints.Add(placement.Position.XY());
                    linkPoints.Add(placementOfMirrored.Position.XY());
                    linkProperties.Add(EntangledProperties.Position);
                    linkProperties.Add(EntangledProperties.Position);
                }

                // Orientation links are gathered the same way but tagged Orientation, so Draw
                // colors them differently.
                int positionEntanglementUniqueId2 = GetUniqueIdOfPair(EntangledProperties.Orientation, entanglement);

                if (positionEntanglementUniqueId2 != -1)
                {
                    Entity entityBeingMirrored = entityManager.GetEntityByUniqueId(positionEntanglementUniqueId2);
                    Placement placementOfMirrored = placementComponents.GetComponentFor(entityBeingMirrored);

                    linkPoints.Add(placement.Position.XY());
                    linkPoints.Add(placementOfMirrored.Position.XY());
                    linkProperties.Add(EntangledProperties.Orientation);
                    linkProperties.Add(EntangledProperties.Orientation);
                }
            }
        }

        protected override void OnEntityAdded(Entity entity, int liveId)
        {
            // A reused slot starts with no originator role.
            originators[liveId] = EntangledProperties.None;

            base.OnEntityAdded(entity, liveId);
        }

        protected override void OnEntityRemoved(Entity entity, int liveId)
        {
            originators[liveId] = EntangledProperties.None;

            base.OnEntityRemoved(entity, liveId);
        }

        /// <summary>
        /// Only EntanglementOriginator is handled; data.Int32 carries the requested kind, and All
        /// is rejected. The target's mark is cleared first, then set to the requested kind only if
        /// that kind shares a bit with the target's own entanglement. The partners' marks are then
        /// cleared so they stop driving the target. Returns 0 and marks the message handled.
        /// </summary>
        protected override int OnHandleMessage(Entity target, Message message, ref MessageData data, object sender)
        {
            int result = 0;
            switch (message)
            {
                case Message.EntanglementOriginator:

                    EntangledProperties entanglementProperties = (EntangledProperties)data.Int32;

                    if (entanglementProperties == EntangledProperties.All)
                    {
                        throw new ArgumentException("Can only entangle one");
                    }

                    originators[target.LiveId] = EntangledProperties.None;

                    Entanglement entanglement = entanglementComponents.GetComponentFor(target);

                    if (entanglement != null)
                    {
                        if ((entanglement.EntangledProperties & entanglementProperties) != 0)
                        {
                            originators[target.LiveId] = entanglementProperties;
                        }

                        if ((entanglement.EntangledProperties & EntangledProperties.Position) != 0)
                        {
                            Debug.Assert(entanglement.UniqueIdOfPairPosition != -1);
                            Entity entity = EntityManager.Main.GetEntityByUniqueId(entanglement.UniqueIdOfPairPosition);
                            originators[entity.LiveId] = EntangledProperties.None;
                        }
                        if ((entanglement.EntangledProperties & EntangledProperties.Orientation) != 0)
                        {
                            Debug.Assert(entanglement.UniqueIdOfPairOrientation != -1);
                            Entity entity = EntityManager.Main.GetEntityByUniqueId(entanglement.UniqueIdOfPairOrientation);
                            originators[entity.LiveId] = EntangledProperties.None;
                        }
                    }

                    data.Handled = true;
                    break;
                default:
                    break;
            }

            return result;
        }

        private float phase = 0;
        /// <summary>
        /// Draws nothing until OnProcessEntities has collected links, and it uses that pass's
        /// endpoints, so the links show positions after the latest propagation.
        /// </summary>
        public void Draw()
        {
            // Phase grows by 0.22 radians per Draw call and wraps at 2π, which gives the shader a
            // repeating animation value.
            phase += 0.22f;
            phase = phase % (MathHelper.TwoPi);
            if (linkPoints.Count > 0)
            {
                // The matrices and phase are set, and the first pass applied, once before the
                // vertex loop, so all links go out in a single draw call.
                this.entanglementEffect.Parameters["View"].SetValue(camera.View);
                this.entanglementEffect.Parameters["World"].SetValue(Matrix.CreateScale(camera.Scale, camera.Scale * LaserSystem.philScale, 1));
                this.entanglementEffect.Parameters["Projection"].SetValue(camera.Projection);
                this.entanglementEffect.Parameters["Phase"].SetValue(phase);
                this.entanglementEffect.CurrentTechnique.Passes[0].Apply();


                // Steps two points at a time: link k uses points 2k and 2k+1 and vertices 4k to
                // 4k+3, since current is twice the point index.
                for (int iLaserLinkages = 0; iLaserLinkages < linkPoints.Count; iLaserLinkages += 2)
                {
                    Vector2 originalA = linkPoints[iLaserLinkages];
                    Vector2 originalB = linkPoints[iLaserLinkages + 1];
                    Vector2 a = originalA;
                    Vector2 b = originalB;

                    a += standardOffset;
                    b += standardOffset;

                    Vector2 fromAtoB = b - a;

                    // Example offset: a link running (4, 0) from a to b has perpendicular (0, -4),
                    // which normalizes to (0, -1) and scales to (0, -0.2).
                    float totalDistance = fromAtoB.Length();

                    // The perpendicular half-width offset turns each segment into a quad 0.40
                    // units wide; endpoints that coincide have none and draw nothing.
                    Vector2 offsetUnit = totalDistance > 0 ? Vector2.Normalize(new Vector2(fromAtoB.Y, -fromAtoB.X)) * EffectWidth * 0.5f : Vector2.Zero;

                    // This default color is used for orientation links. A kind with only position
                    // bits gets Goldenrod, and a kind with both position and orientation bits gets
                    // its own color and texture wrap.
                    Color color = new Color(32, 218, 165);

                    EntangledProperties ep = linkProperties[iLaserLinkages];
                    // textureWrap is texture repeats per unit of length; at 0.5, a link 4 units
                    // long gets U from 0 to 2, so the texture tiles twice.
                    float textureWrap = 0.5f;
                    if ((ep & EntangledProperties.Position) != 0)
                    {
                        if ((ep & EntangledProperties.Orientation) != 0)
                        {
                            textureWrap = 0.71f;
                            color = new Color(218, 218, 165);
                        }
                        else
                        {
                            color = Color.Goldenrod;
                        }
                    }


                    int current = iLaserLinkages * 2;
                    float totalDistanceDividedByEffectLength = (totalDistance * textureWrap);
                    laserVertices[current + 0] = new VertexPositionColorTexture(new Vector3(a + offsetUnit, 0), color, new Vector2(0, 0));
                    laserVertices[current + 1] = new VertexPositionColorTexture(new Vector3(b + offsetUnit, 0), color, new Vector2(totalDistanceDividedByEffectLength, 0));
                    laserVertices[current + 2] = new VertexPositionColorTexture(new Vector3(a - offsetUnit, 0), color, new Vector2(0, 1));
                    laserVertices[current + 3] = new VertexPositionColorTexture(new Vector3(b - offsetUnit, 0), color, new Vector2(totalDistanceDividedByEffectLength, 1));
                }

                // Wrap sampling makes U coordinates above 1 repeat the texture along the link.
                this.game.GraphicsDevice.SamplerStates[0] = SamplerState.LinearWrap;


                // The primitive count equals linkPoints.Count because each link adds two points
                // and two triangles.
                this.game.GraphicsDevice.DrawUserIndexedPrimitives(
                        PrimitiveType.TriangleList,
                        laserVertices,
                        0,
                        laserVertices.Length,
                        laserIndices,
                        0,
                        linkPoints.Count);
            }
        }

    }
}
