/*
 * Moves the shared camera to follow an entity, and lets callers set its look-at point or view
 * direction directly. Each frame, unless EditorOverride is set, it walks the tracked entities in
 * slot order and centres the camera on the first one whose ViewPoint has FollowEntity set and
 * which has a Placement. It then stops, so at most one entity is followed per frame.
 */
using Dalrolor.Core;
using Dalrolor.Core.Components;
using Microsoft.Xna.Framework;

namespace LudumDareTest2.Systems
{
    class CameraSystem : EntitySystem
    {
        private IComponentMapper<Dalrolor.Core.Components.ViewPoint> viewPointComponents;
        private Camera camera;

        public CameraSystem(Camera camera)
            :base(new []{ComponentTypeIds.ViewPoint}, null)
        {
            viewPointComponents = EntityManager.Main.GetComponentManager<Dalrolor.Core.Components.ViewPoint>(ComponentTypeIds.ViewPoint);
            this.camera = camera;
        }

        public void SetCameraPosition(Vector3 lookAt)
        {
            // Update runs straight away so the camera's position, matrices and bounds match the
            // new point.
            camera.LookAt = lookAt;
            camera.Update();
        }

        public void SetDirectionToViewer(Vector3 dir)
        {
            camera.DirectionToViewer = dir;
            camera.Update();
        }

        // for editor override
        public bool EditorOverride { get; set; }

        protected override void OnProcessEntities()
        {
            if (!EditorOverride)
            {
                var manager = EntityManager.Main;
                for (int i = 0; i < partitionIndex; i++)
                {
                    var liveId = slotToLiveId[i];
                    var entity = manager.GetEntityByLiveId(liveId);
                    var viewpoint = viewPointComponents.GetComponentFor(entity);
                    if (viewpoint.FollowEntity)
                    {
                        var placement = EntityManager.Main.GetComponent(entity, ComponentTypeIds.Placement) as Placement;
                        // A following entity without a Placement is passed over, and the search
                        // goes on to the next slot.
                        if (placement != null)
                        {
                            Vector3 position;
                            placement.GetPosition(out position);
                            SetCameraPosition(position);
                            return;
                        }
                    }
                }
            }
        }


    }
}
