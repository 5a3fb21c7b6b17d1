/*
 * Loads one guitar sound for each note letter C to B, and plays a chord string as those notes, one
 * per character, at volume 0.08.
 */
using System;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Audio;

namespace LudumDareTest2
{
    class MusicManager
    {
        /// <summary>
        /// Fourteen slots, of which the constructor fills only 0 to 6.
        /// </summary>
        SoundEffect[] notes = new SoundEffect[14];
        static char[] noteNames = new char[] {
            'C','D','E','F','G','A','B'
        };

        public MusicManager(ContentManager contentManager)
        {
            for (int i = 0; i < noteNames.Length; i++)
			{
                notes[i] = contentManager.Load<SoundEffect>("Audio\\Guitar\\" + noteNames[i]);
			}
        }


        public void PlayChord(string chord)
        {
            foreach (var noteNameUnparsed in chord)
            {
                var noteName = char.ToUpper(noteNameUnparsed);
                // A character that matches no letter keeps index 0 and plays C. So "ceg" plays C,
                // E and G, while "c#" plays C twice, and an empty string plays nothing.
                var noteIndex = 0;
                for (int i = 0; i < noteNames.Length; i++)
			    {
                    if(noteNames[i] == noteName)
                    {
                        noteIndex = i;
                        break;
                    }
			    }
                
                notes[noteIndex].Play(0.08f, 0f, 0f);
            }
        }
        
    }
}
