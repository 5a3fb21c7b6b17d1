/*
 * Loads one guitar sample per note letter, C through B, and plays a chord by triggering one sample
 * per character at volume 0.08.
 */
using System;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;

namespace LudumDareTest2
{
	class MusicManager
	{
		static readonly char[] noteNames = new char[] { 'C', 'D', 'E', 'F', 'G', 'A', 'B' };
		SoundEffect[] notes = new SoundEffect[14];

		public MusicManager( ContentManager contentManager )
		{
			for ( int i = 0; i < noteNames.Length; i++ )
			{
				notes[i] = contentManager.Load<SoundEffect>( "Audio\\Guitar\\" + noteNames[i] );
			}
		}

		public void PlayChord( string chord )
		{
			foreach ( char c in chord )
			{
				char charUpper = char.ToUpper( c );
				// Characters outside C..B keep index 0 and sound as C. Lower-case letters play the
				// same notes as upper-case ones.
				int index = 0;
				for ( int i = 0; i < noteNames.Length; i++ )
				{
					if ( noteNames[i] == charUpper )
					{
						index = i;
						break;
					}
				}
				this.notes[index].Play( 0.08f, 0.0f, 0.0f );
			}
		}
	}
}
