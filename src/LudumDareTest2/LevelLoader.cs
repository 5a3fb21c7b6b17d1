/*
 * Builds a level from Level<n>.txt, read in order: a name line, legend lines binding a character
 * to a copied template with optional facing and colour, a blank line, entanglement lines pairing
 * two characters, a blank line, then the character grid to the end of the file. Each non-space
 * grid character spawns an entity at its column and row. Entanglement components are added and
 * partner unique ids resolved only after the whole grid is read, and the grid size goes to the
 * laser and entanglement systems.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Dalrolor.Core;
using Dalrolor.Core.Components;
using Microsoft.Xna.Framework;
using LudumDareTest2.Systems;

namespace LudumDareTest2
{
    /// <summary>
    /// Holds the two systems whose Grid it sets after each Load, and exposes the name and number of
    /// the last level loaded.
    /// </summary>
    class LevelLoader
    {
        public LevelLoader(LaserSystem laserSystem, EntanglementSystem entanglementSystem)
        {
            this.laserSystem = laserSystem;
            this.entanglementSystem = entanglementSystem;
        }

        private LaserSystem laserSystem;
        private EntanglementSystem entanglementSystem;
        
        public void LoadNext()
        {
           
        }

        public string LevelName { get; private set; }
        public int LevelNumber { get; private set; }

        /// <summary>
        /// Parsing rotation numbers with a fixed en-US culture keeps the result independent of the
        /// machine's regional settings.
        /// </summary>
        IFormatProvider enusFormatProvider = new CultureInfo("en-us");
        public void Load(int number)
        {
            EntityManager entityManager = EntityManager.Main;
            string fullFilePath = "Level" + number + ".txt";
            LevelNumber = number;
                
            using (Stream stream = File.OpenRead(fullFilePath))
            {
                StreamReader reader = new StreamReader(stream);
                this.LevelName = reader.ReadLine();

                Dictionary<char, EntityTemplate> charToTemplate = new Dictionary<char, EntityTemplate>();
                string line = reader.ReadLine();
                // The legend begins right after the name line and ends at the first empty line or
                // at the end of the file.
                while (line != null && line.Length > 0)
                {
                    char c = line[0];
                    // Each legend line reads as 'c template [facing [colour]]': one character, a
                    // space, then space-separated words.
                    if (line[1] != ' ')
                        throw new InvalidDataException();
                    string args = line.Substring(2);
                    string[] inputs = args.Split(' ');


                    EntityTemplate template = EntityTemplateManager.GetTemplateByName(inputs[0]);

                    // The level number is prefixed so that templates from different levels do not
                    // clash. The true argument replaces the copy an earlier load made.
                    string templateName = this.LevelNumber.ToString() + c.ToString();
                    template = EntityTemplate.CreateFromOther(templateName, template);

                    EntityTemplateManager.AddTemplate(template, true);

                    // An optional second word sets the copy's facing in degrees, e.g. 'Up' gives
                    // 270; any other word rejects the file.
                    if (inputs.Length > 1)
                    {
                        Placement p = template.ComponentArray[ComponentTypeIds.Placement] as Placement;

                        if (inputs[1] == "Left")
                            p.OrientationAngle = 180;
                        else if (inputs[1] == "Up")
                            p.OrientationAngle = 270;
                        else if (inputs[1] == "Down")
                            p.OrientationAngle = 90;
                        else if (inputs[1] == "Right")
                            p.OrientationAngle = 0;
                        else
                            throw new InvalidDataException();
                    }
                    // An optional third word sets the laser colour from the letters R, G and B;
                    // e.g. 'RB' gives (255, 0, 255), and a word with none of them leaves black.
                    if (inputs.Length > 2)
                    {
                        LaserInteractive laserInteractive = template.ComponentArray[ComponentTypeIds.LaserInteractive] as LaserInteractive;

                        Color color = Color.Black;

                        if (inputs[2].Contains("R"))
                            color.R = 255;
                        if (inputs[2].Contains("G"))
                            color.G = 255;
                        if (inputs[2].Contains("B"))
                            color.B = 255;

                        laserInteractive.Color = color;
                            
                    }
                    charToTemplate[c] = template;
                    line = reader.ReadLine();
                }

                Dictionary<char, Entanglement> entanglements = new Dictionary<char, Entanglement>();
                Dictionary<char, char> pairMapping = new Dictionary<char, char>();
                // The entanglement section starts after the legend's blank line and ends at the
                // next empty line.
                line = reader.ReadLine();
                while (line != null && line.Length > 0)
                {
                    // Each line reads as 'x a b Property arg ...': the first word is ignored, a
                    // and b are the paired grid characters, and any number of Orientation or
                    // Position clauses follow.
                    string[] parts = line.Split(' ');

                    char currentChar = parts[1][0];
                    Entanglement entanglement;
                    // One Entanglement per character is shared across lines, so a character named
                    // in several lines gathers the flags of all of them.
                    if (!entanglements.ContainsKey(currentChar))
                    {
                        entanglement = new Entanglement();
                        entanglements[currentChar] = entanglement;
                    }
                    else
                    {
                        entanglement = entanglements[currentChar];
                    }

                    char entangledChar = parts[2][0];
                    Entanglement entanglement2;
                    if (!entanglements.ContainsKey(entangledChar))
                    {
                        entanglement2 = new Entanglement();
                        entanglements[entangledChar] = entanglement2;
                    }
                    else
                    {
                        entanglement2 = entanglements[entangledChar];
                    }

                    // Each clause consumes its argument by advancing i inside the loop; an unknown
                    // word throws.
                    for(int i=3;i<parts.Length;i++)
                    {
                        if (parts[i] == "Orientation")
                        {
                            i++;
                            entanglement.EntangledProperties |= EntangledProperties.Orientation;
                            entanglement2.EntangledProperties |= EntangledProperties.Orientation;
                            // The partner gets the opposite quarter-turn offset so either end can
                            // drive: with 'Orientation 1', turning a to 90 sets b to 180, and b
                            // driving at 180 sets a back to 90.
                            entanglement.RotationEntanglement = int.Parse(parts[i], enusFormatProvider);
                            entanglement2.RotationEntanglement = -entanglement.RotationEntanglement;

                            pairMapping[currentChar] = entangledChar;
                            pairMapping[entangledChar] = currentChar;
                        }
                        else if (parts[i] == "Position")
                        {
                            i++;
                            string arg = parts[i];
                            // The codes may also follow as separate tokens: "Position HF V".
                            while (i + 1 < parts.Length && (parts[i + 1].StartsWith("H") || parts[i + 1].StartsWith("V")))
                                arg += parts[++i];

                            // H links X and V links Y; an F right after the letter mirrors that
                            // axis on both ends, e.g. 'HFV' links both axes with only X mirrored.
                            if (arg.Contains("H"))
                            {

                                entanglement.EntangledProperties |= EntangledProperties.XPosition;
                                entanglement2.EntangledProperties |= EntangledProperties.XPosition;

                                if (arg.Contains("HF"))
                                {
                                    entanglement.PositionHFlip = true;
                                    entanglement2.PositionHFlip = true;
                                }
                                

                            }
                            if (arg.Contains("V"))
                            {

                                entanglement.EntangledProperties |= EntangledProperties.YPosition;
                                entanglement2.EntangledProperties |= EntangledProperties.YPosition;

                                if (arg.Contains("VF"))
                                {
                                    entanglement.PositionVFlip = true;
                                    entanglement2.PositionVFlip = true;
                                }

                                
                            }
                            // Position partners use the character plus 128 as key, e.g. 'a' (97)
                            // is stored at 225, so one dictionary keeps both kinds of partner
                            // apart.
                            pairMapping[(char)(currentChar + 128)] = entangledChar;
                            pairMapping[(char)(entangledChar + 128)] = currentChar;
                        }
                        else
                            throw new InvalidDataException();
                    }



                    line = reader.ReadLine();
                }
                Dictionary<char, int> charToUniqueId = new Dictionary<char, int>();
                line = reader.ReadLine();
                int minWidth = 0;
                int height = 0;
                // The grid runs to the end of the file; each line is one row, and an empty line
                // still counts as a row.
                while (line != null)
                {
                    minWidth = Math.Max(minWidth, line.Length);
                    for (int i = 0; i < line.Length; i++)
                    {
                        if (line[i] != ' ')
                        {

                            EntityTemplate template = charToTemplate[line[i]];
                            Entity e = entityManager.AllocateForGeneratedContent(template, Game1.LevelObjectOwner);
                            Placement placement = e.GetComponent(ComponentTypeIds.Placement) as Placement;
                            if (placement != null)
                            {
                                // Column i and row height become X and Y, so Y grows down the
                                // file.
                                placement.Position = new Vector3(i, height, 0);
                            }

                            // Pair ids are looked up by character, so an entangled character must
                            // appear only once in the grid; for other characters the last
                            // instance's id simply overwrites.
                            if (entanglements.ContainsKey(line[i]))
                            {
                                if (charToUniqueId.ContainsKey(line[i]))
                                    throw new InvalidDataException("Duplicate instances for entangled entity: " + line[i]);
                            }

                            charToUniqueId[line[i]] = e.UniqueId;
                        }
                    }
                    height++;
                    line = reader.ReadLine();
                }
                // Both systems get the grid size in cells, e.g. three rows of at most 8 characters
                // give 8 by 3.
                this.laserSystem.Grid = new Rectangle(0, 0, minWidth, height);
                this.entanglementSystem.Grid = new Rectangle(0, 0, minWidth, height);

                // Entangled characters that never appear in the grid are skipped here, but a
                // partner missing from the grid makes the id lookup throw.
                foreach(var kvp in charToUniqueId)
                {
                    if (entanglements.ContainsKey(kvp.Key))
                    {
                        Entity entity = entityManager.GetEntityByUniqueId(kvp.Value);
                        bool created;
                        Entanglement entanglement = entityManager.AddComponentToEntity(entity, ComponentTypeIds.Entanglement, out created) as Entanglement;

                        entanglement.ApplyFromTemplate(entanglements[kvp.Key]);

                        if ((entanglement.EntangledProperties & EntangledProperties.Position) != 0)
                            entanglement.UniqueIdOfPairPosition = charToUniqueId[pairMapping[(char)(kvp.Key + 128)]];
                        if (entanglement.EntangledProperties.HasFlag(EntangledProperties.Orientation))
                            entanglement.UniqueIdOfPairOrientation = charToUniqueId[pairMapping[kvp.Key]];
                    }
                }
            }
        }
    }
}
