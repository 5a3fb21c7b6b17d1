/*
 * Builds five entity templates (brick, mirror, laser emitter, laser filter and laser receptor) as
 * arrays of components and registers each with EntityTemplateManager under its string id. Every
 * template pairs a Placement with two other components. An Aspect gives the bounding shape, size
 * and model id, and a LaserInteractive gives the laser effect. The mirror and filter also take
 * mouse input, and the mirror adds a Physics component. Create is the entry point and runs Base
 * before Lasers.
 */
using Dalrolor.Core;
using Dalrolor.Core.Components;
using Microsoft.Xna.Framework;

namespace LudumDareTest2
{
    class CreateTemplates
    {
        public static void Create()
        {
            CreateTemplates.Base();
            CreateTemplates.Lasers();
        }
        
        public static void Base()
        {
        	string brickId = "Brick";
        	
    		// The array length must match the number of slots filled below, since any slot left
    		// unset stays null in the template.
    		Component[] brickTemplate = new Component[3];
        	        	   
        	brickTemplate[0] = new Placement
        	{
        		WholeNumbersOnly = true
        	};
        	
        	// The brick is the only template given a tint here.
        	brickTemplate[1] = new Aspect
        	{
        		Tint = Color.Blue,
        		BoundingVolumeType = BoundingVolumeType.Box,
        		Size = 1.0f,
        		ModelNameId = "Brick".DalrolorId()
        	};
        	
        	brickTemplate[2] = new LaserInteractive
        	{
        		LaserEffect = LaserEffect.Vanish,
        		Color = Color.White
        	};

        	EntityTemplateManager.AddTemplate(new EntityTemplate(brickId, brickTemplate), false);
        	
        	//   Mirror
        	
        	string mirrorId = "Mirror";        	
        	// Assigning a new array to the same variable leaves the brick's array, already passed
        	// to its EntityTemplate, unchanged. Every later template repeats this pattern.
        	brickTemplate = new Component[5];
        	        	   
        	brickTemplate[0] = new Placement
        	{        		
        		IntegerOrientation = 0,
        	};
        	
        	brickTemplate[1] = new Aspect
        	{
        		BoundingVolumeType = BoundingVolumeType.Circle,
        		Size = 1.0f,
        		ModelNameId = "Triangle".DalrolorId()
        	};
        	
        	// Unlike the emitter, filter and receptor, the mirror's laser component sets an
        	// orientation offset of -1. This sits alongside the Placement's IntegerOrientation of
        	// 0.
        	brickTemplate[2] = new LaserInteractive
        	{
        		LaserEffect = LaserEffect.Deflector,
        		IntegerOrientationOffset = -1,
        		Color = Color.White
        	};
        	
        	brickTemplate[3] = new Physics();
        	
        	// The mirror and the filter are the only templates given a MouseInput, both active and
        	// rotatable.
        	brickTemplate[4] = new MouseInput
        	{
        		Active = true,
        		Rotatable = true
        	};

        	EntityTemplateManager.AddTemplate(new EntityTemplate(mirrorId, brickTemplate), false);
        
        	//   Laser emitter
        	
        	string emitterId = "Laser";
        	
    		brickTemplate = new Component[3];
        	        	   
        	brickTemplate[0] = new Placement
        	{
        		WholeNumbersOnly = true
        	};
        	
        	brickTemplate[1] = new Aspect
        	{        		
        		BoundingVolumeType = BoundingVolumeType.Circle,
        		Size = 1.0f,
        		ModelNameId = "LaserSource".DalrolorId()
        	};
        	
        	brickTemplate[2] = new LaserInteractive
        	{
        		LaserEffect = LaserEffect.Source,
        		Color = Color.White
        	};

        	EntityTemplateManager.AddTemplate(new EntityTemplate(emitterId, brickTemplate), false);
        	
        	//   Laser Filter
        	
        	string filterId = "LaserFilter";        	
        	brickTemplate = new Component[4];
        	        	   
        	// The filter's Placement keeps its defaults, while the brick, emitter and receptor set
        	// WholeNumbersOnly.
        	brickTemplate[0] = new Placement();
        	
        	brickTemplate[1] = new Aspect
        	{        		
        		BoundingVolumeType = BoundingVolumeType.Circle,
        		Size = 1.0f,
        		ModelNameId = "LaserFilter".DalrolorId()
        	};
        	
        	brickTemplate[2] = new LaserInteractive
        	{
        		LaserEffect = LaserEffect.Filter,
        		Color = Color.White
        	};
        	
        	brickTemplate[3] = new MouseInput
        	{
        		Active = true,
        		Rotatable = true
        	};
        	
        	EntityTemplateManager.AddTemplate(new EntityTemplate(filterId, brickTemplate), false);
        	
        	//   Laser Receptor
        	
        	string receptorId = "LaserReceptor";
        	brickTemplate = new Component[3];
        	
        	brickTemplate[0] = new Placement
        	{
        		WholeNumbersOnly = true
        	};
        	
        	brickTemplate[1] = new Aspect
        	{
        		BoundingVolumeType = BoundingVolumeType.Circle,
        		Size = 1.0f,
        		ModelNameId = "LaserReceptor".DalrolorId()
        	};
        	
        	brickTemplate[2] = new LaserInteractive
        	{
        		LaserEffect = LaserEffect.Receptor,
        		Color = Color.White
        	};
        	
        	EntityTemplateManager.AddTemplate(new EntityTemplate(receptorId, brickTemplate), false);
}
        
        public static void Lasers()
        {
        	
        }
    }
}
