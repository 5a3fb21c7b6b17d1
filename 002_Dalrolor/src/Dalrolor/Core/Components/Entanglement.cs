/*
 * Stores one entity's entanglement link: which properties are linked, the unique ids of its
 * position and orientation partners (-1 when there is none), a rotation offset in quarter turns
 * and two position flip flags. The constructor, Init and Reset all clear the partner ids.
 */
namespace Dalrolor.Core.Components
{
    public class Entanglement : Component
    {
		private const byte CurrentVersion = 1;

		public Entanglement()
			: base(20)
		{
			UniqueIdOfPairPosition = -1;
			UniqueIdOfPairOrientation = -1;
		}
		
		public override void Init()
        {
			UniqueIdOfPairPosition = -1;
			UniqueIdOfPairOrientation = -1;
			EntangledProperties = EntangledProperties.None;
		}

		public override void Reset()
        {
			UniqueIdOfPairPosition = -1;
			UniqueIdOfPairOrientation = -1;
			EntangledProperties = EntangledProperties.None;
		}

		/// <summary>
		/// Copies settings only; the partner ids stay as they were and must be set afterwards, as
		/// LevelLoader does.
		/// </summary>
		public override void ApplyFromTemplate(Component template)
        {
			Entanglement other = template as Entanglement;
			EntangledProperties = other.EntangledProperties;
			RotationEntanglement = other.RotationEntanglement;
			PositionVFlip = other.PositionVFlip;
			PositionHFlip = other.PositionHFlip;
        }
		

		public EntangledProperties EntangledProperties {get; set; }
		public int UniqueIdOfPairPosition {get; set; }
		public int UniqueIdOfPairOrientation {get; set; }
		public int RotationEntanglement {get; set; }
		public bool PositionVFlip {get; set; }
        public bool PositionHFlip {get; set; }
    }
}
