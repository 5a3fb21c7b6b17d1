/*
 * Builds one puzzle level from the text file LevelN.txt. The file holds a name line, a block of
 * legend lines, a block of entanglement lines and then the character map, and each of the first
 * blocks ends at an empty line. Legend lines turn a map character into a per-level copy of a named
 * entity template, with optional facing and laser color. Entanglement lines build one template
 * Entanglement per character and record which character it is paired with. Map characters then
 * spawn entities at their column and row. The grid size then goes to the laser and entanglement
 * systems, and each placed entangled entity gets its Entanglement component with its partner's
 * unique id filled in.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using Dalrolor.Core;
using Dalrolor.Core.Components;
using LudumDareTest2.Systems;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;

namespace LudumDareTest2
{
    class LevelLoader
    {
        /// <summary>
        /// Load gives both systems only the map's bounding Grid; the entanglement system uses it to
        /// mirror positions.
        /// </summary>
        private LaserSystem laserSystem;
        private EntanglementSystem entanglementSystem;

        private string levelName;

        private int levelNumber;

        /// <summary>
        /// Orientation turn counts are parsed with this en-US culture, so the level text is read
        /// the same way whatever the machine's culture is.
        /// </summary>
        private IFormatProvider enusFormatProvider = new System.Globalization.CultureInfo("en-us");

        public LevelLoader(LaserSystem laserSystem, EntanglementSystem entanglementSystem)
        {
            this.laserSystem = laserSystem;
            this.entanglementSystem = entanglementSystem;
        }

        public void LoadNext()
        {

        }

        public string LevelName
        {
            get { return levelName; }
            private set { levelName = value; }
        }

        public int LevelNumber
        {
            get { return levelNumber; }
            private set { levelNumber = value; }
        }

        /// <summary>
        /// Fills the global EntityManager.Main with the level's entities and sets LevelNumber and
        /// LevelName as the file is read. A missing file throws from File.OpenRead, and a map
        /// character with no legend line throws KeyNotFoundException at the charLegend lookup.
        /// </summary>
        public void Load(int number)
        {

            EntityManager entityManager = EntityManager.Main;

            // This is a relative path, so it resolves against the current working directory; for
            // example, number 3 opens Level3.txt.
            string levelFile = "Level" + number+ ".txt";

            this.LevelNumber = number;

            using (Stream openStream = File.OpenRead(levelFile))
            {
                StreamReader sr = new StreamReader(openStream);

                //line 1: level name
                this.LevelName = sr.ReadLine();

                //line 2-...: CharLegend
                Dictionary<char, EntityTemplate> charLegend = new Dictionary<char, EntityTemplate>();
                //CharLegend c PrefabName (Left / Up / Down / Right) (laser color as R, G and/or B)
                //e.g
                //C Source Right R
                //P Reciever Right RGB
                //K Conductor


                string line = sr.ReadLine();

                // The legend block ends at the first empty line or at end of file, and that empty
                // line is consumed.
                while (line != null && line.Length > 0)
                {
                    char c = line[0];
                    // Each legend line must be a character, one space, then space-separated
                    // arguments; a line only one character long throws IndexOutOfRangeException
                    // here.
                    char space = line[1];

                    if (space != ' ')
                    {
                        throw new InvalidDataException();
                    }

                    string firstLineArguments = line.Substring(2);
                    string[] components = firstLineArguments.Split(' ');

                    EntityTemplate template = EntityTemplateManager.GetTemplateByName(components[0]);

                    //build unique entity template name for the entity... (so as not to overwrite the main component)
                    string generatedContentTemplateName = this.LevelNumber + c.ToString();
                    // Facing and color are set on this copy, so the shared prefab keeps its own
                    // values; for example, level 3 and character 'C' give a template named "3C".
                    template = EntityTemplate.CreateFromOther(generatedContentTemplateName, template);

                    EntityTemplateManager.AddTemplate(template, true);

                    if (components.Length > 1)
                    {
                        Placement placement = (Placement)template.ComponentArray[Placement.ComponentId];

                        // Facing words map to angles in degrees: Right 0, Down 90, Left 180, Up
                        // 270. Any other word, including a lower-case one, throws
                        // InvalidDataException.
                        if (components[1] == "Left")
                            placement.OrientationAngle = 180;
                        else if (components[1] == "Up")
                            placement.OrientationAngle = 270;
                        else if (components[1] == "Down")
                            placement.OrientationAngle = 90;
                        else if (components[1] == "Right")
                            placement.OrientationAngle = 0;
                        else
                            throw new InvalidDataException();
                    }

                    // The third argument holds case-sensitive channel letters. Starting from
                    // black, each letter present sets its channel to 255, so "R" gives red, "RG"
                    // gives (255, 255, 0) and "RGB" gives white; other letters are ignored.
                    if (components.Length > 2)
                    {
                        LaserInteractive laserInteractive = (LaserInteractive)template.ComponentArray[LaserInteractive.ComponentId];

                        Color clsColor = Color.Black;

                        if (components[2].Contains("R"))
                        {
                            clsColor.R = 255;
                        }
                        if (components[2].Contains("G"))
                        {
                            clsColor.G = 255;
                        }
                        if (components[2].Contains("B"))
                        {
                            clsColor.B = 255;
                        }

                        laserInteractive.Color = clsColor;
                    }

                    // A repeated legend character replaces the earlier entry.
                    charLegend[c] = template;
                    line = sr.ReadLine();
                }

                //NOTE: make them all exist before linking them (as they may not be defined before use)
                //line ...: entanglements
                Dictionary<char, Entanglement> charKey = new Dictionary<char, Entanglement>();
                // Maps each character to its orientation partner. Position partners are stored
                // under the character plus 128, so both kinds of pairing share this dictionary
                // without overwriting each other; for example, 'U' (85) is keyed as char 213.
                Dictionary<char, char> charKeyPair = new Dictionary<char,char>();
                //e.g.
                //Entangle K L Orientation 1
                //Entangle U D Position HF V
                //H  -> x positions follow one another, HF mirrors them horizontally
                //V  -> y positions follow one another, VF mirrors them vertically

                line = sr.ReadLine();
                while (line != null && line.Length > 0)
                {
                    //#A Entangle <-- part of level specification
                    //#B X <-- first reference
                    //#C Y <-- second reference
                    //#D Orientation or Position <-- what is entangled (one or more)
                    //#E 1 <-- orientation entanglement
                    //#E H <-- position entanglement

                    string[] components = line.Split(' ');

                    // Checked only in debug builds; a release build accepts any first word.
                    Debug.Assert(components[0] == "Entangle");

                    // Only the first character of each reference token is used. A character seen
                    // for the first time gets a fresh template Entanglement, and later lines that
                    // name it keep adding flags to that same object.
                    char componentAKey = components[1][0];
                    if (!charKey.ContainsKey(componentAKey))
                    {
                        var linkageA = new Entanglement();
                        charKey[componentAKey] = linkageA;
                    }
                    var linkage = charKey[componentAKey];

                    char componentBKey = components[2][0];
                    if (!charKey.ContainsKey(componentBKey))
                    {
                        var linkageA = new Entanglement();
                        charKey[componentBKey] = linkageA;
                    }
                    var linkageB = charKey[componentBKey];


                    // Tokens from index 3 on are read as a sequence of property groups, so one
                    // line may entangle both orientation and position. Each branch consumes its
                    // own argument token, and the i++ at the end steps past it.
                    int i = 3;
                    while (i < components.Length)
                    {
                        if (components[i] == "Orientation")
                        {
                            i++;

                            linkage.EntangledProperties |= EntangledProperties.Orientation;
                            linkageB.EntangledProperties |= EntangledProperties.Orientation;

                            // A gets the turn count and B gets its negation, so for "Entangle K L
                            // Orientation 1" K stores 1 and L stores -1, which keeps the relation
                            // consistent whichever side drives.
                            linkage.RotationEntanglement = (int.Parse(components[i],this.enusFormatProvider));//this is how many turns...
                            linkageB.RotationEntanglement = -linkage.RotationEntanglement;//both ways.

                            charKeyPair[componentAKey] = componentBKey;
                            charKeyPair[componentBKey] = componentAKey;
                        }
                        else if (components[i] == "Position")
                        {
                            i++;
                            string position = components[i];//H (and/or V)
                            // The codes may also follow as separate tokens: "Position HF V".
                            while (i + 1 < components.Length && (components[i + 1].StartsWith("H") || components[i + 1].StartsWith("V")))
                                position += components[++i];

                            // For "Position HF V" the tokens join into "HFV": H turns on X
                            // entanglement with horizontal mirroring, and V turns on Y
                            // entanglement without mirroring. Flags are OR-ed into both members,
                            // so a character named in several lines accumulates them.
                            if (position.Contains("H"))
                            {
                                linkage.EntangledProperties |= EntangledProperties.XPosition;
                                linkageB.EntangledProperties |= EntangledProperties.XPosition;

                                if (position.Contains("HF"))
                                {
                                    linkage.PositionHFlip = true;
                                    linkageB.PositionHFlip = true;
                                }
                            }
                            if (position.Contains("V"))
                            {
                                linkage.EntangledProperties |= EntangledProperties.YPosition;
                                linkageB.EntangledProperties |= EntangledProperties.YPosition;
                                if (position.Contains("VF"))
                                {
                                    linkage.PositionVFlip = true;
                                    linkageB.PositionVFlip = true;
                                }
                            }
                            



                            // The pairing is recorded in both directions, so each side can find
                            // the other's unique id once the map is placed.
                            charKeyPair[(char)(componentAKey+128)] = componentBKey;
                            charKeyPair[(char)(componentBKey+128)] = componentAKey;
                        }

                        else
                            throw new InvalidDataException();


                        i++;
                    }



                    line = sr.ReadLine();
                }

                //Populate map: each character places an instance of its template
                Dictionary<char, int> charDictionary = new Dictionary<char, int>();
                // Map rows run to the end of the file. The row index becomes Y and the column
                // index becomes X, a space leaves the cell empty, and an empty line still counts
                // as a row.
                line = sr.ReadLine();

                int widthOfMap = 0;
                int heightOfMap = 0;

                while (line != null)
                {
                    // Width is the longest row, so ragged rows are allowed; rows "AB" and "ABCD"
                    // make a grid 4 wide and 2 high.
                    widthOfMap = Math.Max(widthOfMap, line.Length);

                    for (int i = 0; i < line.Length; i++)
                    {
                        if (line[i] != ' ')
                        {
                            EntityTemplate source = charLegend[line[i]];

                            Entity entity = entityManager.AllocateForGeneratedContent(source, Game1.LevelObjectOwner);

                            //add placement if possible
                            Placement placement = (Placement)entity.GetComponent(Placement.ComponentId);

                            if (placement != null)
                            {
                                float rotation = 0;

                                // Entities sit at whole-number cell coordinates with Z taken from
                                // rotation, which is 0, so cell (i, row) is placed at (i, row, 0).
                                placement.Position = new Vector3(i, heightOfMap, rotation);
                            }

                            //need to know unique entity id only if it's in the entangledDictionary
                            if (charKey.ContainsKey(line[i]))
                            {
                                // An entangled character may appear at most once, because its
                                // partner is found by character. Other characters may repeat, and
                                // only their last id is kept; the linking loop never reads those
                                // ids.
                                if (charDictionary.ContainsKey(line[i]))
                                    throw new InvalidDataException("Duplicate instances for entangled entity: " + line[i]);
                            }
                            charDictionary[line[i]] = entity.UniqueId;
                        }
                    }


                    heightOfMap++;
                    line = sr.ReadLine();
                }

                // Both systems get the map's bounding rectangle, measured in cells.
                laserSystem.Grid = new Rectangle(0, 0, widthOfMap, heightOfMap);
                entanglementSystem.Grid = new Rectangle(0, 0, widthOfMap, heightOfMap);

                // Linking waits until every cell is placed, because a partner may appear later in
                // the map than the entity that refers to it.
                foreach (KeyValuePair<char, int> entanglementChar in charDictionary)
                {
                    if (charKey.ContainsKey(entanglementChar.Key))
                    {

                        Entity entity = entityManager.GetEntityByUniqueId(entanglementChar.Value);

                        //add entanglement
                        bool newComponent;
                        Entanglement entanglement = (Entanglement)entityManager.AddComponentToEntity(entity, Entanglement.ComponentId, out newComponent);

                        Debug.Assert(newComponent);//i know it should be new...

                        // Copies the link kinds, turn count and flip flags from the character's
                        // template; the partner ids stay -1 until they are set below.
                        entanglement.ApplyFromTemplate(charKey[entanglementChar.Key]);

                        // The position partner is found through the +128 key. A partner character
                        // that never appears in the map makes this lookup throw
                        // KeyNotFoundException.
                        if ((entanglement.EntangledProperties & EntangledProperties.Position) != 0)
                        {
                            entanglement.UniqueIdOfPairPosition = charDictionary[charKeyPair[(char)(entanglementChar.Key+128)]];
                        }
                        if ((entanglement.EntangledProperties & EntangledProperties.Orientation) == EntangledProperties.Orientation)
                        {
                            entanglement.UniqueIdOfPairOrientation = charDictionary[charKeyPair[entanglementChar.Key]];
                        }
                    }
                }
            }
        }
    }
}
