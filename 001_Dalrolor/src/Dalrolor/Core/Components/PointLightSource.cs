/*
 * Holds a point light's range, intensity and color as an entity component, starting as white with
 * range 5 and intensity 1. Serialize and Deserialize move a version byte and then the three values
 * through a binary stream in one fixed order. The template methods compare or copy the same three
 * values.
 */
using System;
using System.IO;
using Microsoft.Xna.Framework;

namespace Dalrolor.Core.Components
{
	public class PointLightSource : Component
	{
		const byte CurrentVersion = 0x01;

		float range;
		float intensity;
		Color color;

		public PointLightSource()
			: base( ( int )ComponentTypeId.PointLightSource )
		{
			this.Color = Color.White;
			this.Range = 5.0f;
			this.Intensity = 1.0f;
		}

		public float Range { get { return this.range; } set { this.range = value; } }
		public float Intensity { get { return this.intensity; } set { this.intensity = value; } }
		public Color Color { get { return this.color; } set { this.color = value; } }

		public override void Init()
		{
		}

		public override void Reset()
		{
		}

		public override void Deserialize( BinaryReader reader )
		{
			byte version = reader.ReadByte();
			this.Range = reader.ReadSingle();
			this.Intensity = reader.ReadSingle();
			Color color = Color.White;
			// Color travels as its packed 32-bit value, so the starting White is fully overwritten
			// by the value that was written.
			color.PackedValue = reader.ReadUInt32();
			this.Color = color;
		} 

		public override void Serialize( BinaryWriter writer )
		{
			writer.Write( PointLightSource.CurrentVersion );
			writer.Write( this.Range );
			writer.Write( this.Intensity );
			writer.Write( this.Color.PackedValue );
		}

		public override bool IsDifferent( Entity entity, Component template )
		{
			PointLightSource typedTemplate = template as PointLightSource;
			// The component counts as different from the template if any one of the three values
			// differs.
			return ( ( this.Range != typedTemplate.Range || this.Intensity != typedTemplate.Intensity) || this.Color != typedTemplate.Color );
		}

		public override void ApplyFromTemplate( Component template )
		{
			PointLightSource typedTemplate = template as PointLightSource;
			this.Range = typedTemplate.Range;
			this.Intensity = typedTemplate.Intensity;
			this.Color = typedTemplate.Color;
		}
	}
}
