/*
 * Moves the shared camera to follow an entity. Each pass finds the first ViewPoint entity marked
 * FollowEntity that has a Placement and centers the camera on its position. If EditorOverride is
 * set, the camera stays wherever calls to the setters put it.
 */
using Dalrolor.Core;
using Dalrolor.Core.Components;
using Microsoft.Xna.Framework;

namespace LudumDareTest2.Systems
{
	class CameraSystem : EntitySystem
	{
		IComponentMapper<Dalrolor.Core.Components.ViewPoint> viewPointComponents;
		Camera camera;
		bool editorOverride;

		public CameraSystem( Camera camera )
			: base( new[] { ( int )ComponentTypeId.ViewPoint } )
		{
			this.viewPointComponents = EntityManager.Main.GetComponentManager<Dalrolor.Core.Components.ViewPoint>( ( int )ComponentTypeId.ViewPoint );
			this.camera = camera;
		}

		/// <summary>
		/// Both setters call Camera.Update right away, so the matrices and bounding box match the
		/// new value.
		/// </summary>
		public void SetCameraPosition( Vector3 lookAt )
		{
			this.camera.LookAt = lookAt;
			this.camera.Update();
		}

		public void SetDirectionToViewer( Vector3 dir )
		{
			this.camera.DirectionToViewer = dir;
			this.camera.Update();
		}

		public bool EditorOverride
		{
			get { return this.editorOverride; }
			set { this.editorOverride = value; }
		}

		protected override void OnProcessEntities()
		{
			if ( !this.EditorOverride )
			{
				EntityManager entityManager = EntityManager.Main;
				for ( int i = 0; i < this.partitionIndex; i++ )
				{
					int liveId = this.slotToLiveId[i];
					Entity entity = entityManager.GetEntityByLiveId( liveId );

					ViewPoint viewPoint = this.viewPointComponents.GetComponentFor( entity );

					if ( viewPoint.FollowEntity )
					{
						Dalrolor.Core.Components.Placement placement = EntityManager.Main.GetComponent( entity, ( int )ComponentTypeId.Placement ) as Dalrolor.Core.Components.Placement;
						if ( placement != null )
						{
							Vector3 pos;
							placement.GetPosition( out pos );
							this.SetCameraPosition( pos );
							// Only the first qualifying entity drives the camera; any later ones
							// in the slots are ignored.
							break;
						}
					}
				}
			}
		}
	}
}
