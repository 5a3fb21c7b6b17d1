/*
 * Stores a value change from InitialValue to FinalValue over TotalSeconds, with SecondsRemaining
 * counting the time left; Setup starts it at full length. Only the version byte goes through
 * Serialize and Deserialize. The four values therefore come from Setup or ApplyFromTemplate, not
 * from a stream.
 */
using System.IO;

namespace Dalrolor.Core.Components
{
	public class Animation : Component
	{
		const byte CurrentVersion = 0x01;
		float finalValue;
		float initialValue;
		float secondsRemaining;
		float totalSeconds;

		public Animation()
			: base( ComponentTypeIds.Animation )
		{
		}

		public float FinalValue { get { return finalValue; } set { this.finalValue = value; } }
		public float InitialValue { get { return this.initialValue; } set { this.initialValue = value; } }
		public float SecondsRemaining { get { return this.secondsRemaining; } set { this.secondsRemaining = value; } }
		public float TotalSeconds { get { return this.totalSeconds; } set { this.totalSeconds = value; } }

		public void Setup( float initialValue, float finalValue, float seconds )
		{
			this.FinalValue = finalValue;
			this.InitialValue = initialValue;
			this.TotalSeconds = seconds;
			// Remaining time starts equal to the total, so Setup(0, 1, 2) gives 2 of 2 seconds
			// left.
			this.SecondsRemaining = seconds;
		}

		public override void Init()
		{
		}
		
		public override void Reset()
		{
		}

		public override void Deserialize( BinaryReader reader )
		{
			byte version = reader.ReadByte();
		}

		public override void Serialize( BinaryWriter writer )
		{
			writer.Write( Animation.CurrentVersion );
		}

		public override bool IsDifferent( Entity entity, Component template )
		{
			Animation typedTemplate = template as Animation;
			// Only FinalValue is compared, so different start values or times alone do not count
			// as a difference.
			return ( this.FinalValue != typedTemplate.FinalValue );
		}

		public override void ApplyFromTemplate( Component template )
		{
			Animation typedTemplate = template as Animation;
			this.FinalValue = typedTemplate.FinalValue;
			this.InitialValue = typedTemplate.InitialValue;
			this.TotalSeconds = typedTemplate.TotalSeconds;
			this.SecondsRemaining = typedTemplate.SecondsRemaining;
		}
	}
}
