/*
 * Draws each entity that has Aspect and Placement as a sprite. OnProcessEntities rebuilds a list
 * of texture, position, scale, tint and rotation from the components. Draw renders that list later
 * with additive blending, scaled by the camera. Draw therefore shows whatever the last processing
 * pass captured.
 */
using Dalrolor.Core;
using Dalrolor.Core.Components;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Collections.Generic;

namespace LudumDareTest2.Systems
{
    class RenderSystem : EntitySystem 
    {
        IComponentMapper<Placement> placementComponents;
        IComponentMapper<Aspect> aspectComponents;
        private Camera camera;
        private struct TexAndPos
        {
            public Texture2D Texture;
            public Vector3 Position;
            public float Size;
            public Color Tint;
            public float Rotation;
        };
        private List<TexAndPos> textures = new List<TexAndPos>();

        public RenderSystem(Camera camera)
            : base(
                new int[]{ComponentTypeIds.Aspect,ComponentTypeIds.Placement}
        )
        {
            placementComponents = EntityManager.Main.GetComponentManager<Placement>(ComponentTypeIds.Placement);
            aspectComponents = EntityManager.Main.GetComponentManager<Aspect>(ComponentTypeIds.Aspect);

            this.camera = camera;
            
        }

        protected override void OnProcessEntities()
        {
            base.OnProcessEntities();

            var entityManager = EntityManager.Main;
            textures.Clear();
            for (int i = 0; i < partitionIndex; ++i)
            {
                int liveId = slotToLiveId[i];
                Entity entity = entityManager.GetEntityByLiveId(liveId);
                Placement placement = placementComponents.GetComponentFor(entity);
                Aspect aspect = aspectComponents.GetComponentFor(entity);
                var texture = Game1.GetTextureForId(aspect.ModelNameId);
                TexAndPos texAndPos = new TexAndPos() 
                { 
                    Size = aspect.Size / texture.Width,
                    Texture = texture,
                    Tint = aspect.Tint,
                    Rotation = MathHelper.ToRadians(placement.OrientationAngle)
                };
                // Written through the out parameter straight into the struct's field.
                placement.GetPosition(out texAndPos.Position);
                textures.Add(texAndPos);
            }
        }

        public void Draw(SpriteBatch spriteBatch)
        {
            // FrontToBack sorts sprites by their layer depth, which is each entity's Position.Z.
            spriteBatch.Begin(SpriteSortMode.FrontToBack, BlendState.Additive);
            foreach (var tex in textures)
            {
                // A centered origin makes the position the sprite's center and the point it
                // rotates about.
                var org = new Vector2(tex.Texture.Width / 2f, tex.Texture.Height / 2f);
                // This shifts everything by half a world unit: at Scale 32, position (0, 0) is
                // drawn at pixel (16, 16).
                var offset = new Vector2(camera.Scale * 0.5f);
                spriteBatch.Draw(tex.Texture, offset + new Vector2(tex.Position.X * camera.Scale, tex.Position.Y * camera.Scale), null, tex.Tint, tex.Rotation, org, tex.Size * camera.Scale, SpriteEffects.None, tex.Position.Z);
            }
            spriteBatch.End();
        }
    }
}
