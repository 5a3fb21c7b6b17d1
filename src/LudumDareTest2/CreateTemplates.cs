/*
 * Registers the game's entity templates with EntityTemplateManager; Create runs Base and then
 * Lasers, whose body is empty. Base adds five templates, each made of a Placement, an Aspect and a
 * LaserInteractive with its own LaserEffect and a white Color. Mirror alone also gets Physics, and
 * Mirror and LaserFilter are the two that get an active, rotatable MouseInput.
 */
using Dalrolor.Core;
using Dalrolor.Core.Components;
using Microsoft.Xna.Framework;
using Dalrolor;

namespace LudumDareTest2
{
    class CreateTemplates
    {
        public static void Create()
        {
            Base();
            Lasers();
        }


        public static void Base()
        {
            // Brick is the only template that sets a Tint, here blue, and its LaserEffect is
            // Vanish.
            EntityTemplateManager.AddTemplate(new EntityTemplate("Brick", new Component[]{
				new Placement
				{
					// Brick, Laser and LaserReceptor set WholeNumbersOnly on their Placement;
					// Mirror and LaserFilter, the two rotatable ones, don't.
					WholeNumbersOnly = true
				},
				new Aspect
				{
					Tint = Color.Blue,
					BoundingVolumeType = BoundingVolumeType.Box,
					Size = 1,
					ModelNameId = "Brick".DalrolorId()
				},
				new LaserInteractive
				{
					LaserEffect = LaserEffect.Vanish,
					Color = Color.White
				},
			}), false);

            // Mirror uses the Triangle model, starts at IntegerOrientation 0, and its
            // LaserInteractive carries an IntegerOrientationOffset of -1.
            EntityTemplateManager.AddTemplate(new EntityTemplate("Mirror", new Component[]{
                new Placement
                {
                    IntegerOrientation = 0
                },
                new Aspect
                {
                    BoundingVolumeType = BoundingVolumeType.Circle,
                    Size = 1,
                    ModelNameId = "Triangle".DalrolorId()
                },
                new LaserInteractive
                {
                    LaserEffect = LaserEffect.Deflector,
                    IntegerOrientationOffset = -1,
                    Color = Color.White
                },
                new Physics(),
                new MouseInput
                {
                    Active = true,
                    Rotatable = true
                }
            }), false);

            EntityTemplateManager.AddTemplate(new EntityTemplate("Laser", new Component[]{
				new Placement
				{
					WholeNumbersOnly = true
				},
				new Aspect
				{
					BoundingVolumeType = BoundingVolumeType.Circle,
					Size = 1,
					ModelNameId = "LaserSource".DalrolorId()
				},
				new LaserInteractive
				{
					LaserEffect = LaserEffect.Source,
					Color = Color.White
				}

            }), false);

            EntityTemplateManager.AddTemplate(new EntityTemplate("LaserFilter", new Component[]{
				new Placement
				{
				},
				new Aspect
				{
					BoundingVolumeType = BoundingVolumeType.Circle,
					Size = 1,
					ModelNameId = "LaserFilter".DalrolorId()
				},
				new LaserInteractive
				{
					LaserEffect = LaserEffect.Filter,
					Color = Color.White
				},
                new MouseInput
                {
                    Active = true,
                    Rotatable = true
                }
            }), false);


            EntityTemplateManager.AddTemplate(new EntityTemplate("LaserReceptor", new Component[]{
				new Placement
				{
					WholeNumbersOnly = true
				},
				new Aspect
				{
					BoundingVolumeType = BoundingVolumeType.Circle,
					Size = 1,
					ModelNameId = "LaserReceptor".DalrolorId()
				},
				new LaserInteractive
				{
					LaserEffect = LaserEffect.Receptor,
					Color = Color.White
				}
			}), false);
        }

        /// <summary>
        /// Empty; Create calls it after Base.
        /// </summary>
        public static void Lasers()
        {
        }
    }
}
