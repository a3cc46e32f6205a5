/*
 * Reads an XML file whose root element is UltimateBackup and rebuilds it as a default, custom or
 * special-unit definition model, picked by the generic type requested. It then passes the result
 * to an XMLParser built on the same path for serialization. TryConvertUBToPR loads and checks the
 * document and dispatches on typeof(T). The chosen converter walks the root's children down
 * through ConvertVD and the vehicle, ped and weapon parsers. FixUpChances spreads weights evenly
 * when a list's chances sum to zero, FixUpPax forces passenger counts, and Cayo Perico, tow trucks
 * and animal control come from hard-coded defaults.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

using PolicingRedefined.Backup.Customization.Models;
using PolicingRedefined.Engine;
using PolicingRedefined.Engine.IO;
using PolicingRedefined.Engine.Utility.Resources;

namespace PolicingRedefined.Backup.Customization.Conversion
{
    /// <summary>
    /// Holds no state other than HadAnySuccessfulConversion, and every converter builds fresh model
    /// objects per call. ParseBool is an extension method, which C# allows only in a non-nested
    /// static class such as this one.
    /// </summary>
    internal static class UBConverter
    {
        /// <summary>
        /// Compared with the root's LocalName, so a root in any XML namespace still matches. The
        /// comparison is ordinal and case-sensitive, so a differently cased root is not detected.
        /// </summary>
        private const string UBRootTag = "UltimateBackup";
            
        /// <summary>
        /// Only ever set to true here, never reset. It turns true after the type dispatch succeeds
        /// and before serialization, so it is already true if the later write throws. Being static,
        /// it spans every file converted in the process.
        /// </summary>
        internal static bool HadAnySuccessfulConversion { get; private set; }

        /// <summary>
        /// Returns false only when the root is not UltimateBackup. Every other outcome either
        /// returns true after handing the result to the parser or throws. T must be exactly one of
        /// the three definition classes; a subclass fails the typeof equality checks and ends in
        /// InvalidCastException. Nothing here catches exceptions, so load errors, int.Parse
        /// failures in the item parsers and serialization errors all reach the caller.
        /// </summary>
        internal static bool TryConvertUBToPR<T>(string filePath, out T definitions) where T : class
        {
            // The out parameter must be assigned on every path, so it starts null and stays null
            // whenever the method returns false or throws.
            definitions = null;
            
            // Detect if file is UB.
            if (IsUltimateBackupFile(filePath, out XDocument document) == false)
            {
                // Nothing is parsed or written on this path, and the success flag is left
                // unchanged.
                return false;
            }

            // File is UB at this point, do conversion.
            string definitionsTypeName = typeof(T).Name;
            // typeof(T).Name is the simple class name without its namespace, for example
            // BackupCustomDefinitions.
            Logger.LogDebug($"Detected UB file at '{filePath}'. Attempting to convert to PR '{definitionsTypeName}'.");

            // Read UB and parse to PR.
            XElement root = document.Root;
            // IsUltimateBackupFile already proved Root is non-null, so in practice this rejects a
            // root with no child elements, such as an empty UltimateBackup element or one holding
            // only text.
            if (root == null || root.HasElements == false)
            {
                // Reaching this means the root tag matched but held nothing to convert; no
                // definitions are produced and the flag is not set.
                throw new FormatException($"Failed to read UB file '{filePath}' because root was empty.");
            }
            
            // Built before conversion but only used after it. If a converter throws, the parser is
            // never asked to write.
            XMLParser<T> xmlParser = new XMLParser<T>(filePath);
            
            // The direct children are the category elements, such as LocalPatrol, Ambulance or
            // SpecialUnit. Each converter picks the names it knows and skips the rest.
            XElement[] children = document.Root.Elements().ToArray();
            
            // Convert.
            if (typeof(T) == typeof(BackupDefaultDefinitions))
            {
                // The as-cast cannot produce null here, because the typeof check just proved T is
                // exactly this class.
                definitions = ConvertDefaultDefinitions(children) as T;
            }
            else if (typeof(T) == typeof(BackupCustomDefinitions))
            {
                definitions = ConvertCustomDefinitions(children) as T;
            }
            else if (typeof(T) == typeof(BackupSpecialUnitDefinitions))
            {
                definitions = ConvertSpecialUnitDefinitions(children) as T;
            }
            else
            {
                // Reached only after the file was confirmed as UB, so an unsupported T gives the
                // caller an exception rather than a false result.
                throw new InvalidCastException($"Unknown unit definition type '{definitionsTypeName}'.");
            }

            HadAnySuccessfulConversion = true;
            
            // Write our definitions.
            xmlParser.SerializeXML(definitions);
            return true;
        }
        
        /// <summary>
        /// Builds one mapping per known category, each holding per-region division arrays. If a
        /// category element appears twice, the later one replaces the earlier, because each case
        /// assigns rather than merges. Categories missing from the file keep whatever the
        /// BackupDefaultDefinitions constructor set. Tow trucks and animal control are never read
        /// from the file; after the loop they are always set to built-in defaults.
        /// </summary>
        private static BackupDefaultDefinitions ConvertDefaultDefinitions(XElement[] children)
        {
            // Starts from the model's own defaults; only categories found in the file are
            // replaced.
            BackupDefaultDefinitions definitions = new BackupDefaultDefinitions();

            // Children are processed in document order, which decides which occurrence wins when a
            // category repeats.
            foreach (XElement child in children)
            {
                // Computed before the switch even for unrecognised names, so an unknown category
                // costs an array but is otherwise ignored.
                XElement[] ubMapping = child.Elements().ToArray();
                // Source names and model names differ in places: FemaleLocalPatrol maps to
                // LocalFemalePatrol, K9LocalPatrol to LocalK9Patrol, and FireTruck to
                // FireDepartment.
                switch (child.Name.LocalName)
                {
                    case "LocalPatrol":
                        definitions.LocalPatrol = ConvertVDMapping(ubMapping);
                        break;
                    
                    case "FemaleLocalPatrol":
                        definitions.LocalFemalePatrol = ConvertVDMapping(ubMapping);
                        break;
                    
                    case "StatePatrol":
                        definitions.StatePatrol = ConvertVDMapping(ubMapping);
                        break;
                    
                    case "FemaleStatePatrol":
                        definitions.StateFemalePatrol = ConvertVDMapping(ubMapping);
                        break;
                    
                    case "LocalSWAT":
                        definitions.LocalSWAT = ConvertVDMapping(ubMapping);
                        break;
                    
                    case "NooseSWAT":
                        definitions.NooseSWAT = ConvertVDMapping(ubMapping);
                        break;
                    
                    case "K9LocalPatrol":
                        // isK9 only affects the Cayo Perico fallback, where it sets the default
                        // dog model. K9 attributes in the source are read by ConvertVD for every
                        // category.
                        definitions.LocalK9Patrol = ConvertVDMapping(ubMapping, isK9: true);
                        break;
                    
                    case "K9StatePatrol":
                        definitions.StateK9Patrol = ConvertVDMapping(ubMapping, isK9: true);
                        break;
                    
                    case "LocalAir":
                        definitions.LocalAir = ConvertVDMapping(ubMapping);
                        break;
                    
                    case "NooseAir":
                        definitions.NooseAir = ConvertVDMapping(ubMapping);
                        break;
                    
                    case "PoliceTransport":
                        definitions.PoliceTransport = ConvertVDMapping(ubMapping);
                        break;
                    
                    case "Ambulance":
                        // The named arguments skip mapping, so a new mapping is created. Every
                        // vehicle in every region gets exactly 1 passenger at chance 100,
                        // replacing any pax and pax_chance values read from the file.
                        definitions.Ambulance = ConvertVDMapping(ubMapping, fixPax: 1, fixPaxChance: 100);
                        break;
                    
                    case "FireTruck":
                        definitions.FireDepartment = ConvertVDMapping(ubMapping);
                        break;
                    
                    case "Coroner":
                        // Same forced single passenger as Ambulance.
                        definitions.Coroner = ConvertVDMapping(ubMapping, fixPax: 1, fixPaxChance: 100);
                        break;
                }
            }

            // The out arguments write straight into the definition's members. Those must be
            // fields, not properties, for out to compile.
            GetDefaultTowTrucks(out definitions.SmallTowTruck, out definitions.LargeTowTruck, out definitions.FlatbedTowTruck);
            definitions.AnimalControl = GetDefaultAnimalControl();

            return definitions;
        }
        
        /// <summary>
        /// Unlike the default path, categories may repeat: regions from each occurrence are
        /// appended to that category's list. For example, two LocalPatrol elements with two
        /// CustomRegion children each yield four entries. Every category array is assigned at the
        /// end, so absent categories become empty arrays rather than null. No tow-truck or
        /// animal-control entries are added here.
        /// </summary>
        private static BackupCustomDefinitions ConvertCustomDefinitions(XElement[] children)
        {
            BackupCustomDefinitions definitions = new BackupCustomDefinitions();

            // One accumulator per category. They become the model's arrays only after all children
            // have been read.
            List<BackupVehicleDivisionCustomMapping> localPatrol = new List<BackupVehicleDivisionCustomMapping>();
            List<BackupVehicleDivisionCustomMapping> localFemalePatrol = new List<BackupVehicleDivisionCustomMapping>();
            List<BackupVehicleDivisionCustomMapping> statePatrol = new List<BackupVehicleDivisionCustomMapping>();
            List<BackupVehicleDivisionCustomMapping> stateFemalePatrol = new List<BackupVehicleDivisionCustomMapping>();
            
            List<BackupVehicleDivisionCustomMapping> localSWAT = new List<BackupVehicleDivisionCustomMapping>();
            List<BackupVehicleDivisionCustomMapping> nooseSWAT = new List<BackupVehicleDivisionCustomMapping>();

            List<BackupVehicleDivisionCustomMapping> localK9Patrol = new List<BackupVehicleDivisionCustomMapping>();
            List<BackupVehicleDivisionCustomMapping> stateK9Patrol = new List<BackupVehicleDivisionCustomMapping>();

            List<BackupVehicleDivisionCustomMapping> localAir = new List<BackupVehicleDivisionCustomMapping>();
            List<BackupVehicleDivisionCustomMapping> nooseAir = new List<BackupVehicleDivisionCustomMapping>();

            List<BackupVehicleDivisionCustomMapping> policeTransport = new List<BackupVehicleDivisionCustomMapping>();

            List<BackupVehicleDivisionCustomMapping> ambulance = new List<BackupVehicleDivisionCustomMapping>();
            List<BackupVehicleDivisionCustomMapping> fireDepartment = new List<BackupVehicleDivisionCustomMapping>();
            List<BackupVehicleDivisionCustomMapping> coroner = new List<BackupVehicleDivisionCustomMapping>();
            
            foreach (XElement child in children)
            {
                // ConvertCustomVDMapping keeps only CustomRegion elements, so fixed-region
                // children such as LosSantosCity in the same category are not used on this path.
                XElement[] ubMapping = child.Elements().ToArray();
                
                switch (child.Name.LocalName)
                {
                    case "LocalPatrol":
                        localPatrol.AddRange(ConvertCustomVDMapping(ubMapping));
                        break;
                    
                    case "FemaleLocalPatrol":
                        localFemalePatrol.AddRange(ConvertCustomVDMapping(ubMapping));
                        break;
                    
                    case "StatePatrol":
                        statePatrol.AddRange(ConvertCustomVDMapping(ubMapping));
                        break;
                    
                    case "FemaleStatePatrol":
                        stateFemalePatrol.AddRange(ConvertCustomVDMapping(ubMapping));
                        break;
                    
                    case "LocalSWAT":
                        localSWAT.AddRange(ConvertCustomVDMapping(ubMapping));
                        break;
                    
                    case "NooseSWAT":
                        nooseSWAT.AddRange(ConvertCustomVDMapping(ubMapping));
                        break;
                    
                    case "K9LocalPatrol":
                        localK9Patrol.AddRange(ConvertCustomVDMapping(ubMapping));
                        break;
                    
                    case "K9StatePatrol":
                        stateK9Patrol.AddRange(ConvertCustomVDMapping(ubMapping));
                        break;
                    
                    case "LocalAir":
                        localAir.AddRange(ConvertCustomVDMapping(ubMapping));
                        break;
                    
                    case "NooseAir":
                        nooseAir.AddRange(ConvertCustomVDMapping(ubMapping));
                        break;
                    
                    case "PoliceTransport":
                        policeTransport.AddRange(ConvertCustomVDMapping(ubMapping));
                        break;
                    
                    case "Ambulance":
                        // The positional 1 and 100 are fixPax and fixPaxChance. They force one
                        // passenger at chance 100, just as the default path does.
                        ambulance.AddRange(ConvertCustomVDMapping(ubMapping, 1, 100));
                        break;
                    
                    case "FireTruck":
                        fireDepartment.AddRange(ConvertCustomVDMapping(ubMapping));
                        break;
                    
                    case "Coroner":
                        coroner.AddRange(ConvertCustomVDMapping(ubMapping, 1, 100));
                        break;
                }
            }

            // Assigned unconditionally, so a category with no regions becomes a zero-length array.
            definitions.LocalPatrol = localPatrol.ToArray();
            definitions.LocalFemalePatrol = localFemalePatrol.ToArray();
            definitions.StatePatrol = statePatrol.ToArray();
            definitions.StateFemalePatrol = stateFemalePatrol.ToArray();
            definitions.LocalSWAT = localSWAT.ToArray();
            definitions.NooseSWAT = nooseSWAT.ToArray();
            definitions.LocalK9Patrol = localK9Patrol.ToArray();
            definitions.StateK9Patrol = stateK9Patrol.ToArray();
            definitions.LocalAir = localAir.ToArray();
            definitions.NooseAir = nooseAir.ToArray();
            definitions.PoliceTransport = policeTransport.ToArray();
            definitions.Ambulance = ambulance.ToArray();
            definitions.FireDepartment = fireDepartment.ToArray();
            definitions.Coroner = coroner.ToArray();

            return definitions;
        }
        
        /// <summary>
        /// Reads only root children named SpecialUnit, each yielding one
        /// BackupSpecialUnitDefinition whose flags come from attributes and whose regions come from
        /// child elements. The definition object itself is passed as the mapping to
        /// ConvertVDMapping, so it is filled in place with the fixed regions and the default Cayo
        /// Perico. Its CustomMappings come from the CustomRegion children.
        /// </summary>
        private static BackupSpecialUnitDefinitions ConvertSpecialUnitDefinitions(XElement[] children)
        {
            BackupSpecialUnitDefinitions definitions = new BackupSpecialUnitDefinitions();
            List<BackupSpecialUnitDefinition> specialUnits = new List<BackupSpecialUnitDefinition>();

            foreach (XElement unit in children)
            {
                // Any other root-level element, such as a LocalPatrol block, is ignored for this
                // type.
                if (unit.Name.LocalName != "SpecialUnit")
                {
                    continue;
                }
                
                // A new definition per element, so one unit's attributes never carry into the
                // next.
                BackupSpecialUnitDefinition specialUnitDef = new BackupSpecialUnitDefinition();

                // Parse attributes.
                XAttribute[] attributes = unit.Attributes().ToArray();
                // Unknown attributes are skipped, and an absent attribute leaves the definition's
                // default value.
                foreach (XAttribute attribute in attributes)
                {
                    switch (attribute.Name.LocalName)
                    {
                        case "name":
                            // Taken verbatim, with no trimming and no check against other units'
                            // names.
                            specialUnitDef.Name = attribute.Value;
                            break;
                        
                        case "role":
                            // Matching is on the lower-cased value, so Medic and MEDIC both become
                            // medic. fireman is renamed firefighter, and any other value falls
                            // back to cop.
                            specialUnitDef.Role = attribute.Value.ToLower() switch
                            {
                                "cop" => "cop",
                                "medic" => "medic",
                                "fireman" => "firefighter",
                                _ => "cop"
                            };
                            break;
                        
                        case "code2":
                            // ParseBool treats only the text true, in any case, as true; values
                            // such as 1 or yes read as false.
                            specialUnitDef.IsCode2 = attribute.ParseBool();
                            break;
                        
                        case "code3":
                            specialUnitDef.IsCode3 = attribute.ParseBool();
                            break;
                        
                        case "pursuit":
                            specialUnitDef.IsPursuit = attribute.ParseBool();
                            break;
                        
                        case "traffic_stop":
                            specialUnitDef.IsTrafficStop = attribute.ParseBool();
                            break;
                        
                        case "felony_stop":
                            specialUnitDef.IsFelonyStop = attribute.ParseBool();
                            break;
                    }
                }
                
                // Parse sub data.
                XElement[] subData = unit.Elements().ToArray();
                // Runs after the attribute loop, so Role is already known. Only medic forces
                // passengers, giving fixPax 1 and fixPaxChance 100. Any other role gives -1 for
                // both, which ConvertVD reads as leaving the file's pax values alone.
                int fixPax = specialUnitDef.Role == "medic" ? 1 : -1;
                int fixPaxChance = fixPax == -1 ? -1 : 100;
                // The return value is discarded because the same object is filled in place.
                // CustomRegion children match no case in ConvertVDMapping's switch and are left
                // for the next line.
                ConvertVDMapping(subData, specialUnitDef, fixPax, fixPaxChance);
                // Pre-filtering means a unit without CustomRegion children takes the empty-array
                // early return. Otherwise the callee filters by the same name again.
                specialUnitDef.CustomMappings = ConvertCustomVDMapping(subData.Where(x => x.Name.LocalName == "CustomRegion").ToArray(), fixPax, fixPaxChance);
                specialUnits.Add(specialUnitDef);
            }

            // Zero SpecialUnit elements produce an empty array, not null.
            definitions.SpecialUnits = specialUnits.ToArray();
            return definitions;
        }
        
        /// <summary>
        /// Fills the four fixed regions from children named LosSantosCity, LosSantosCounty,
        /// BlaineCounty and NorthYankton, each holding VehicleSet elements. A supplied mapping is
        /// mutated and returned; otherwise a new one is made. Regions absent from the source keep
        /// the mapping's prior value. CayoPerico is always overwritten with the built-in default.
        /// </summary>
        private static BackupVehicleDivisionMapping ConvertVDMapping(XElement[] ubMapping, BackupVehicleDivisionMapping mapping = null, int fixPax = -1, int fixPaxChance = -1, bool isK9 = false)
        {
            if (mapping == null)
            {
                mapping = new BackupVehicleDivisionMapping();
            }

            // Parse the fixed regions, aka the base game regions.
            foreach (XElement element in ubMapping)
            {
                // An element with no children, such as an empty BlaineCounty, is skipped and the
                // region keeps its previous value. An element with children but no VehicleSet
                // among them instead yields an empty array.
                if (element.HasElements == false)
                {
                    continue;
                }
                
                // Matching is exact and case-sensitive on the local name. A child with elements
                // but an unknown name is ignored.
                switch (element.Name.LocalName)
                {
                    case "LosSantosCity":
                        XElement[] losSantosCity = element.Elements().ToArray();
                        // Only VehicleSet children become divisions. fixPax and fixPaxChance are
                        // passed down so ConvertVD can force passengers on every vehicle in the
                        // region.
                        mapping.LosSantosCity = losSantosCity
                            .Where(x => x.Name.LocalName == "VehicleSet")
                            .Select(x => ConvertVD(x, fixPax, fixPaxChance))
                            .ToArray();
                        // These are division-level weights. If every VehicleSet in the region sums
                        // to zero chance, they are evened out, so two sets become 50 each.
                        FixUpChances(mapping.LosSantosCity);
                        break;
                    
                    case "LosSantosCounty":
                        XElement[] losSantosCounty = element.Elements().ToArray();
                        mapping.LosSantosCounty = losSantosCounty
                            .Where(x => x.Name.LocalName == "VehicleSet")
                            .Select(x => ConvertVD(x, fixPax, fixPaxChance))
                            .ToArray();
                        FixUpChances(mapping.LosSantosCounty);
                        break;
                    
                    case "BlaineCounty":
                        XElement[] blaineCounty = element.Elements().ToArray();
                        mapping.BlaineCounty = blaineCounty
                            .Where(x => x.Name.LocalName == "VehicleSet")
                            .Select(x => ConvertVD(x, fixPax, fixPaxChance))
                            .ToArray();
                        FixUpChances(mapping.BlaineCounty);
                        break;
                    
                    case "NorthYankton":
                        XElement[] northYankton = element.Elements().ToArray();
                        mapping.NorthYankton = northYankton
                            .Where(x => x.Name.LocalName == "VehicleSet")
                            .Select(x => ConvertVD(x, fixPax, fixPaxChance))
                            .ToArray();
                        FixUpChances(mapping.NorthYankton);
                        break;
                }
            }
            
            // GetDefaultCayoPerico builds a new division object on each call, so mappings do not
            // share the same Cayo Perico division instance.
            mapping.CayoPerico = GetDefaultCayoPerico(isK9);
            return mapping;
        }

        /// <summary>
        /// Turns CustomRegion elements into named custom mappings, each with a zone list and
        /// weighted divisions; other elements are skipped. Regions without a label attribute are
        /// named Unknown #0, Unknown #1 and so on. Numbering restarts at zero on every call, so two
        /// categories can each contain an Unknown #0. A region with no VehicleSet children gets an
        /// empty division array.
        /// </summary>
        private static BackupVehicleDivisionCustomMapping[] ConvertCustomVDMapping(XElement[] ubMapping, int fixPax = -1, int fixPaxChance = -1)
        {
            // Returns early for empty input. A non-empty input with no CustomRegion elements still
            // returns an empty array through the loop.
            if (ubMapping.Length == 0)
            {
                return Array.Empty<BackupVehicleDivisionCustomMapping>();
            }
            
            // The right side of ?? is evaluated only when the label is missing, so the counter
            // advances only for unlabelled regions. Labelled regions between them do not consume a
            // number.
            int unnamedRegionCount = 0;
            // The input length is an upper bound on the capacity, since only CustomRegion elements
            // are added.
            List<BackupVehicleDivisionCustomMapping> definitions = new List<BackupVehicleDivisionCustomMapping>(ubMapping.Length);
            foreach (XElement customRegion in ubMapping)
            {
                if (customRegion.Name.LocalName != "CustomRegion")
                {
                    continue;
                }
                
                // Parse the custom regions from UB since they don't have it.
                BackupVehicleDivisionCustomMapping customMapping = new BackupVehicleDivisionCustomMapping
                {
                    Name = customRegion.Attribute("label")?.Value ?? $"Unknown #{unnamedRegionCount++}"
                };
                
                // Zones and VehicleSet children may appear in any order, and other child names are
                // ignored.
                XElement[] children = customRegion.Elements().ToArray();
                // Capacity guess of one fewer than the child count, allowing for one Zones child.
                // Math.Max keeps it at 0 for a childless region, since a negative capacity would
                // throw ArgumentOutOfRangeException.
                List<BackupVehicleDivision> divisions = new List<BackupVehicleDivision>(Math.Max(0, children.Length - 1));
                foreach (XElement child in children)
                {
                    switch (child.Name.LocalName)
                    {
                        case "Zones":
                            XElement[] zones = child.Elements().ToArray();
                            // Zone text is taken as-is without trimming. A second Zones element
                            // replaces the first.
                            customMapping.Zones = zones
                                .Where(x => x.Name.LocalName == "Zone")
                                .Select(x => x.Value)
                                .ToArray();
                            break;
                        
                        case "VehicleSet":
                            // Each VehicleSet becomes one weighted division of this region.
                            divisions.Add(ConvertVD(child, fixPax, fixPaxChance));
                            break;
                    }
                }
                
                customMapping.VehicleDivisions = divisions.ToArray();
                // Evened out across this region's divisions only when all their chances sum to
                // zero.
                FixUpChances(customMapping.VehicleDivisions);
                definitions.Add(customMapping);
            }

            return definitions.ToArray();
        }
        
        /// <summary>
        /// Builds one division from a VehicleSet. Attributes give chance, spawn distance and K9
        /// appearance, and child lists give vehicles, peds and weapons. Numeric attributes go
        /// through int.Parse, so non-integer text such as 12.5 throws FormatException and aborts
        /// the whole conversion. A list element that appears twice replaces the earlier result, and
        /// lists absent from the source keep the model's defaults.
        /// </summary>
        private static BackupVehicleDivision ConvertVD(XElement vd, int fixPax, int fixPaxChance)
        {
            // A new division per call, so returned objects are never shared between regions.
            BackupVehicleDivision division = new BackupVehicleDivision();
            
            XAttribute[] attributes = vd.Attributes().ToArray();
            foreach (XAttribute attribute in attributes)
            {
                switch (attribute.Name.LocalName)
                {
                    case "chance":
                        // The division's weight among its region's VehicleSets. If all of them are
                        // zero, the caller's FixUpChances evens them out afterwards.
                        division.Chance = int.Parse(attribute.Value);
                        break;
                        
                    case "spawn_distance":
                        division.SpawnDistance = int.Parse(attribute.Value);
                        break;
                    
                    // K9 fields are read for any VehicleSet, whether or not the category is a K9
                    // one.
                    case "k9_model":
                        division.K9Model = attribute.Value;
                        break;
                    
                    case "k9_tex_face":
                        division.K9TexFace = int.Parse(attribute.Value);
                        break;
                    
                    case "k9_tex_shirt":
                        division.K9TexShirt = int.Parse(attribute.Value);
                        break;
                    
                    case "k9_tex_accessories":
                        division.K9TexAccessories = int.Parse(attribute.Value);
                        break;
                }
            }

            // Children are matched only by name; text content directly inside the VehicleSet is
            // ignored.
            XElement[] children = vd.Elements().ToArray();
            foreach (XElement child in children)
            {
                switch (child.Name.LocalName)
                {
                    case "Vehicles":
                        XElement[] vehicles = child.Elements().ToArray();
                        division.Vehicles = vehicles
                            .Where(x => x.Name.LocalName == "Vehicle")
                            .Select(ConvertVDVehicle)
                            .ToArray();
                        // Chances are fixed before passengers. The two touch different fields, so
                        // this order does not change the result.
                        FixUpChances(division.Vehicles);
                        
                        // -1 means keep the file's pax values. Any other value overrides every
                        // vehicle in the list, including ones that had their own pax attributes.
                        if (fixPax != -1)
                        {
                            FixUpPax(division.Vehicles, fixPax, fixPaxChance);
                        }
                        break;
                        
                    case "Peds":
                        XElement[] peds = child.Elements().ToArray();
                        // Ped weights are fixed up like vehicle weights, but passenger forcing
                        // applies only to vehicles.
                        division.Peds = peds
                            .Where(x => x.Name.LocalName == "Ped")
                            .Select(ConvertVDPed)
                            .ToArray();
                        FixUpChances(division.Peds);
                        break;

                    case "NonLethals":
                        XElement[] nonLethals = child.Elements().ToArray();
                        // Non-lethal entries are plain names with no weights, so no chance fix-up
                        // is applied.
                        division.NonLethals = nonLethals
                            .Where(x => x.Name.LocalName == "NonLethal")
                            .Select(w => w.Value)
                            .ToArray();
                        break;
                    
                    case "HandGuns":
                        XElement[] handguns = child.Elements().ToArray();
                        division.HandGuns = handguns
                            .Where(x => x.Name.LocalName == "HandGun")
                            .Select(ConvertVDWeapon)
                            .ToArray();
                        FixUpChances(division.HandGuns);
                        break;
                    
                    case "LongGuns":
                        XElement[] longGuns = child.Elements().ToArray();
                        division.LongGuns = longGuns
                            .Where(x => x.Name.LocalName == "LongGun")
                            .Select(ConvertVDWeapon)
                            .ToArray();
                        // Hand guns and long guns are weighted separately, and each list is
                        // normalised on its own.
                        FixUpChances(division.LongGuns);
                        break;
                }
            }

            return division;
        }
        
        /// <summary>
        /// Reads one Vehicle element. Its text becomes the model name without trimming, while
        /// livery is trimmed. pax and pax_chance set here may later be replaced by FixUpPax.
        /// </summary>
        private static BackupVehicleDivisionVehicle ConvertVDVehicle(XElement vehicle)
        {
            // For example, a Vehicle element with chance 50 and text POLICE3 yields ModelName
            // POLICE3 with Chance 50.
            BackupVehicleDivisionVehicle definition = new BackupVehicleDivisionVehicle
            {
                ModelName = vehicle.Value
            };
            
            XAttribute[] attributes = vehicle.Attributes().ToArray();
            foreach (XAttribute attribute in attributes)
            {
                switch (attribute.Name.LocalName)
                {
                    case "chance":
                        definition.Chance = int.Parse(attribute.Value);
                        break;
                    
                    case "pax":
                        // pax is the passenger count and pax_chance the chance for them to appear.
                        // ConvertVD may override both when a fixed passenger count is in force.
                        definition.PassengersAmount = int.Parse(attribute.Value);
                        break;
                    
                    case "pax_chance":
                        definition.PassengersChance = int.Parse(attribute.Value);
                        break;
                    
                    case "livery":
                        // Trim removes surrounding whitespace, so a value of ' 2 ' is stored as
                        // '2'.
                        definition.Livery = attribute.Value.Trim();
                        break;
                    
                    case "color":
                        // Kept as raw text, not parsed.
                        definition.Color = attribute.Value;
                        break;
                    
                    case "extra1":
                        // extra1 to extra12 each map to their own flag, and only the text true in
                        // any case enables one.
                        definition.HasExtra1 = attribute.ParseBool();
                        break;
                    
                    case "extra2":
                        definition.HasExtra2 = attribute.ParseBool();
                        break;
                    
                    case "extra3":
                        definition.HasExtra3 = attribute.ParseBool();
                        break;
                    
                    case "extra4":
                        definition.HasExtra4 = attribute.ParseBool();
                        break;
                    
                    case "extra5":
                        definition.HasExtra5 = attribute.ParseBool();
                        break;
                    
                    case "extra6":
                        definition.HasExtra6 = attribute.ParseBool();
                        break;
                    
                    case "extra7":
                        definition.HasExtra7 = attribute.ParseBool();
                        break;
                    
                    case "extra8":
                        definition.HasExtra8 = attribute.ParseBool();
                        break;
                    
                    case "extra9":
                        definition.HasExtra9 = attribute.ParseBool();
                        break;
                    
                    case "extra10":
                        definition.HasExtra10 = attribute.ParseBool();
                        break;
                    
                    case "extra11":
                        definition.HasExtra11 = attribute.ParseBool();
                        break;
                    
                    case "extra12":
                        definition.HasExtra12 = attribute.ParseBool();
                        break;
                }
            }

            return definition;
        }
        
        /// <summary>
        /// Copies each recognised appearance attribute onto the ped. Every prop_, tex_ and comp_
        /// value is parsed as an integer, so a non-integer value throws. Unrecognised attributes
        /// are ignored, and missing ones leave model defaults.
        /// </summary>
        private static BackupVehicleDivisionPed ConvertVDPed(XElement ped)
        {
            // The model name comes from the element text, as with vehicles and weapons.
            BackupVehicleDivisionPed definition = new BackupVehicleDivisionPed
            {
                ModelName = ped.Value
            };
            
            XAttribute[] attributes = ped.Attributes().ToArray();
            foreach (XAttribute attribute in attributes)
            {
                switch (attribute.Name.LocalName)
                {
                    case "chance":
                        definition.Chance = int.Parse(attribute.Value);
                        break;
                    
                    case "random_props":
                        definition.RandomizeProps = attribute.ParseBool();
                        break;
                    
                    case "rain_outfit":
                        definition.IsRainOutfit = attribute.ParseBool();
                        break;
                    
                    case "snow_outfit":
                        definition.IsSnowOutfit = attribute.ParseBool();
                        break;
                    
                    case "prop_hats":
                        // Source prop names are plural while model fields may be singular, as with
                        // prop_hats to PropHat and prop_watches to PropWatch.
                        definition.PropHat = int.Parse(attribute.Value);
                        break;
                    
                    case "tex_hats":
                        definition.TextureHat = int.Parse(attribute.Value);
                        break;
                    
                    case "prop_glasses":
                        definition.PropGlasses = int.Parse(attribute.Value);
                        break;
                    
                    case "tex_glasses":
                        definition.TextureGlasses = int.Parse(attribute.Value);
                        break;
                    
                    case "prop_ears":
                        definition.PropEars = int.Parse(attribute.Value);
                        break;
                    
                    case "tex_ears":
                        definition.TextureEars = int.Parse(attribute.Value);
                        break;
                    
                    case "prop_watches":
                        definition.PropWatch = int.Parse(attribute.Value);
                        break;
                    
                    case "tex_watches":
                        definition.TextureWatch = int.Parse(attribute.Value);
                        break;
                    
                    case "comp_face":
                        definition.ComponentFace = int.Parse(attribute.Value);
                        break;
                    
                    case "tex_face":
                        definition.TextureFace = int.Parse(attribute.Value);
                        break;
                    
                    case "comp_beard":
                        definition.ComponentBeard = int.Parse(attribute.Value);
                        break;
                    
                    case "tex_beard":
                        definition.TextureBeard = int.Parse(attribute.Value);
                        break;
                    
                    case "comp_hair":
                        definition.ComponentHair = int.Parse(attribute.Value);
                        break;
                    
                    case "tex_hair":
                        definition.TextureHair = int.Parse(attribute.Value);
                        break;
                    
                    case "comp_shirt":
                        definition.ComponentShirt = int.Parse(attribute.Value);
                        break;
                    
                    case "tex_shirt":
                        definition.TextureShirt = int.Parse(attribute.Value);
                        break;
                    
                    case "comp_pants":
                        definition.ComponentPants = int.Parse(attribute.Value);
                        break;
                    
                    case "tex_pants":
                        definition.TexturePants = int.Parse(attribute.Value);
                        break;
                    
                    case "comp_hands":
                        definition.ComponentHands = int.Parse(attribute.Value);
                        break;
                    
                    case "tex_hands":
                        definition.TextureHands = int.Parse(attribute.Value);
                        break;
                    
                    case "comp_shoes":
                        definition.ComponentShoes = int.Parse(attribute.Value);
                        break;
                    
                    case "tex_shoes":
                        definition.TextureShoes = int.Parse(attribute.Value);
                        break;
                    
                    case "comp_eyes":
                        definition.ComponentEyes = int.Parse(attribute.Value);
                        break;
                    
                    case "tex_eyes":
                        definition.TextureEyes = int.Parse(attribute.Value);
                        break;
                    
                    case "comp_accessories":
                        definition.ComponentAccessories = int.Parse(attribute.Value);
                        break;
                    
                    case "tex_accessories":
                        definition.TextureAccessories = int.Parse(attribute.Value);
                        break;
                    
                    case "comp_tasks":
                        definition.ComponentTasks = int.Parse(attribute.Value);
                        break;
                    
                    case "tex_tasks":
                        definition.TextureTasks = int.Parse(attribute.Value);
                        break;
                    
                    case "comp_decals":
                        definition.ComponentDecals = int.Parse(attribute.Value);
                        break;
                    
                    case "tex_decals":
                        definition.TextureDecals = int.Parse(attribute.Value);
                        break;
                    
                    case "comp_shirtoverlay":
                        definition.ComponentShirtOverlay = int.Parse(attribute.Value);
                        break;
                    
                    case "tex_shirtoverlay":
                        definition.TextureShirtOverlay = int.Parse(attribute.Value);
                        break;
                }
            }

            return definition;
        }

        /// <summary>
        /// Reads one HandGun or LongGun element. The weapon name and up to six component names are
        /// kept as raw strings; only chance is numeric.
        /// </summary>
        private static BackupVehicleDivisionWeapon ConvertVDWeapon(XElement weapon)
        {
            BackupVehicleDivisionWeapon definition = new BackupVehicleDivisionWeapon
            {
                ModelName = weapon.Value
            };

            XAttribute[] attributes = weapon.Attributes().ToArray();
            foreach (XAttribute attribute in attributes)
            {
                switch (attribute.Name.LocalName)
                {
                    case "chance":
                        // The weapon's weight within its own HandGuns or LongGuns list. Zero-sum
                        // lists are evened out by ConvertVD.
                        definition.Chance = int.Parse(attribute.Value);
                        break;
                    
                    case "comp_1":
                        // comp_1 to comp_6 are stored as given, and absent ones keep the default.
                        definition.Component1 = attribute.Value;
                        break;
                    
                    case "comp_2":
                        definition.Component2 = attribute.Value;
                        break;
                    
                    case "comp_3":
                        definition.Component3 = attribute.Value;
                        break;
                    
                    case "comp_4":
                        definition.Component4 = attribute.Value;
                        break;
                    
                    case "comp_5":
                        definition.Component5 = attribute.Value;
                        break;
                    
                    case "comp_6":
                        definition.Component6 = attribute.Value;
                        break;
                }
            }
            
            return definition;
        }
        
        /// <summary>
        /// Built new on each call as a single division at chance 100. It has two vehicles weighted
        /// 70 and 30 and four ped variants at 25 each, so both lists already sum to 100 and need no
        /// fix-up.
        /// </summary>
        private static BackupVehicleDivision[] GetDefaultCayoPerico(bool isK9)
        {
            // GTA V has now multiple DLCs which add more vehicles and peds, we had to think of a better solution for Cayo Perico.
            // We settled with a single "default" division, which is shared across all divisions.
            
            BackupVehicleDivision defaultDivision = new BackupVehicleDivision
            {
                Chance = 100,
                LongGuns = BackupVehicleDivisionWeapon.DefaultLongGunsWeighted.Select(w => w.Item).ToArray(),
                HandGuns = BackupVehicleDivisionWeapon.DefaultHandGunsWeighted.Select(w => w.Item).ToArray(),
                NonLethals = BackupVehicleDivisionWeapon.DefaultNonLethals,
                Vehicles = new []
                {
                    new BackupVehicleDivisionVehicle
                    {
                        // The two vehicle weights, 70 and 30, total 100. Each vehicle carries one
                        // passenger, with passenger chances of 33 and 60 respectively.
                        Chance = 70,
                        PassengersAmount = 1, 
                        PassengersChance = 33, 
                        ModelName = "CRUSADER" 
                    },
                    new BackupVehicleDivisionVehicle
                    {
                        Chance = 30, 
                        PassengersAmount = 1, 
                        PassengersChance = 60, 
                        ModelName = "DUNE3" 
                    },
                },
                Peds = new []
                {
                    new BackupVehicleDivisionPed
                    {
                        // Four ped entries at 25 each sum to 100. They share model and outfit
                        // values and differ only in the ComponentFace and ComponentHair pairs.
                        Chance = 25, 
                        ModelName = "S_M_Y_BlackOps_01", 
                        ComponentFace = 1, 
                        TextureFace = 2, 
                        ComponentHair = 1, 
                        TextureHair = 1, 
                        ComponentShirt = 1, 
                        TextureShirt = 1, 
                        ComponentPants = 1, 
                        TexturePants = 2, 
                        ComponentAccessories = 1, 
                        TextureAccessories = 2, 
                        ComponentTasks = 1, 
                        TextureTasks = 4
                    },
                    new BackupVehicleDivisionPed
                    {
                        Chance = 25, 
                        ModelName = "S_M_Y_BlackOps_01", 
                        ComponentFace = 1, 
                        TextureFace = 2, 
                        ComponentHair = 2, 
                        TextureHair = 1, 
                        ComponentShirt = 1, 
                        TextureShirt = 1, 
                        ComponentPants = 1, 
                        TexturePants = 2, 
                        ComponentAccessories = 1, 
                        TextureAccessories = 2, 
                        ComponentTasks = 1, 
                        TextureTasks = 4
                    },
                    new BackupVehicleDivisionPed
                    {
                        Chance = 25, 
                        ModelName = "S_M_Y_BlackOps_01", 
                        ComponentFace = 2, 
                        TextureFace = 2, 
                        ComponentHair = 1, 
                        TextureHair = 1, 
                        ComponentShirt = 1, 
                        TextureShirt = 1, 
                        ComponentPants = 1, 
                        TexturePants = 2, 
                        ComponentAccessories = 1, 
                        TextureAccessories = 2, 
                        ComponentTasks = 1, 
                        TextureTasks = 4
                    },
                    new BackupVehicleDivisionPed
                    {
                        Chance = 25, 
                        ModelName = "S_M_Y_BlackOps_01", 
                        ComponentFace = 2, 
                        TextureFace = 2, 
                        ComponentHair = 2, 
                        TextureHair = 1, 
                        ComponentShirt = 1, 
                        TextureShirt = 1, 
                        ComponentPants = 1, 
                        TexturePants = 2, 
                        ComponentAccessories = 1, 
                        TextureAccessories = 2, 
                        ComponentTasks = 1, 
                        TextureTasks = 4
                    },
                }
            };

            // Only the K9 categories get a dog model; for all others K9Model stays at its default.
            if (isK9)
            {
                defaultDivision.K9Model = "shepherd";
            }
            
            return new []
            {
                defaultDivision
            };
        }
        
        /// <summary>
        /// Produces three mappings with one division each. All five regions of a mapping point at
        /// the same array, and the same ped array is shared by all three divisions, so changing a
        /// ped through one region or truck type changes it in every other.
        /// </summary>
        private static void GetDefaultTowTrucks(out BackupVehicleDivisionMapping small, out BackupVehicleDivisionMapping big, out BackupVehicleDivisionMapping flatbed)
        {
            BackupVehicleDivisionPed[] peds = 
            {
                // Handles the 4 types of heads
                new BackupVehicleDivisionPed
                {
                    // Four variants at 25 each, differing in face component and texture, for a
                    // total of 100.
                    Chance = 25, ModelName = "S_M_Y_DWService_02", ComponentFace = 1, TextureFace = 1,
                },
                
                new BackupVehicleDivisionPed
                {
                    Chance = 25, ModelName = "S_M_Y_DWService_02", ComponentFace = 1, TextureFace = 2,
                },
                
                new BackupVehicleDivisionPed
                {
                    Chance = 25, ModelName = "S_M_Y_DWService_02", ComponentFace = 2, TextureFace = 1,
                },
                
                new BackupVehicleDivisionPed
                {
                    Chance = 25, ModelName = "S_M_Y_DWService_02", ComponentFace = 3, TextureFace = 1,
                }
            };
            
            // Each truck mapping wraps a single division at chance 100 containing one vehicle at
            // chance 100.
            BackupVehicleDivision[] smallTowTruck =
            {
                new BackupVehicleDivision
                {
                    Chance = 100,
                    Peds = peds,
                    Vehicles = new []
                    {
                        new BackupVehicleDivisionVehicle
                        {
                            Chance = 100, ModelName = "TOWTRUCK2"
                        }
                    }
                }
            };

            // All five region fields, including CayoPerico, reference this same array instance.
            small = new BackupVehicleDivisionMapping
            {
                LosSantosCity = smallTowTruck,
                LosSantosCounty = smallTowTruck,
                BlaineCounty = smallTowTruck,
                NorthYankton = smallTowTruck,
                CayoPerico = smallTowTruck
            };
            
            BackupVehicleDivision[] bigTowTruck =
            {
                new BackupVehicleDivision
                {
                    Chance = 100,
                    Peds = peds,
                    Vehicles = new []
                    {
                        new BackupVehicleDivisionVehicle
                        {
                            Chance = 100, ModelName = "TOWTRUCK"
                        }
                    }
                }
            };

            big = new BackupVehicleDivisionMapping
            {
                LosSantosCity = bigTowTruck,
                LosSantosCounty = bigTowTruck,
                BlaineCounty = bigTowTruck,
                NorthYankton = bigTowTruck,
                CayoPerico = bigTowTruck
            };
            
            BackupVehicleDivision[] bigFlatbed =
            {
                new BackupVehicleDivision
                {
                    Chance = 100,
                    Peds = peds,
                    Vehicles = new []
                    {
                        new BackupVehicleDivisionVehicle
                        {
                            // Only the flatbed vehicle carries ExtraData, a TowTruckData instance;
                            // the other two trucks leave it unset.
                            Chance = 100, ModelName = "FLATBED", ExtraData = new TowTruckData()
                        }
                    }
                }
            };
            
            flatbed = new BackupVehicleDivisionMapping
            {
                LosSantosCity = bigFlatbed,
                LosSantosCounty = bigFlatbed,
                BlaineCounty = bigFlatbed,
                NorthYankton = bigFlatbed,
                CayoPerico = bigFlatbed
            };
        }
        
        /// <summary>
        /// Builds one division and reuses it for all five regions, including Cayo Perico. So this
        /// mapping does not use the GetDefaultCayoPerico division that ConvertVDMapping assigns.
        /// </summary>
        private static BackupVehicleDivisionMapping GetDefaultAnimalControl()
        {
            BackupVehicleDivisionPed[] peds = 
            {
                new BackupVehicleDivisionPed
                {
                    Chance = 100, ModelName = "CSB_TrafficWarden"
                }
            };
            
            BackupVehicleDivision[] division =
            {
                new BackupVehicleDivision
                {
                    Chance = 100,
                    Peds = peds,
                    Vehicles = new []
                    {
                        new BackupVehicleDivisionVehicle
                        {
                            // The only vehicle in this mapping, with an AnimalControlData instance
                            // as its ExtraData.
                            Chance = 100, ModelName = "REBEL2", ExtraData = new AnimalControlData()
                        }
                    }
                }
            };

            // Every region field references the same division array.
            return new BackupVehicleDivisionMapping
            {
                LosSantosCity = division,
                LosSantosCounty = division,
                BlaineCounty = division,
                NorthYankton = division,
                CayoPerico = division
            };
        }

        /// <summary>
        /// XDocument.Load reads the whole file and throws on a missing file or malformed XML. Those
        /// errors therefore surface from TryConvertUBToPR rather than as a false result. The parsed
        /// document is handed back so the caller does not load the file twice.
        /// </summary>
        private static bool IsUltimateBackupFile(string filePath, out XDocument document)
        {
            document = XDocument.Load(filePath);
            // Root?. guards against a document without a root, in which case a null name is
            // compared with the tag and the result is false.
            return document.Root?.Name.LocalName == UBRootTag;
        }
        
        /// <summary>
        /// Rewrites weights only when a list's chances sum to exactly zero; any non-zero total,
        /// even one other than 100, is left alone. The replacement is 100 divided by the count
        /// using integer division. So 4 entries get 25 each, 3 get 33 each for a total of 99, and
        /// more than 100 entries get 0 each.
        /// </summary>
        private static void FixUpChances<T>(T[] chances) where T : class, IRandomizable
        {
            // Null and empty lists return early, which also keeps the division below from dividing
            // by zero.
            if (chances == null || chances.Length == 0)
            {
                return;
            }
            
            int sum = chances.Sum(x => x.Chance);
            // A mixed list such as 50, 0, 0 sums to 50 and is kept as is, so its zero-weight
            // entries stay at zero.
            if (sum != 0)
            {
                return;
            }
            
            // For example, three entries all at 0 give 100 / 3 = 33, so each becomes 33.
            int fixChance = 100 / chances.Length;
            foreach (T chance in chances)
            {
                // Elements are mutated in place. The class constraint makes each loop variable a
                // reference to the array's object, not a copy.
                chance.Chance = fixChance;
            }
        }
        
        /// <summary>
        /// Overwrites both passenger fields on every vehicle regardless of their existing values.
        /// ConvertVD calls it only when pax is not -1.
        /// </summary>
        private static void FixUpPax(BackupVehicleDivisionVehicle[] divisionVehicles, int pax, int paxChance)
        {
            foreach (BackupVehicleDivisionVehicle defVehicle in divisionVehicles)
            {
                defVehicle.PassengersAmount = pax;
                defVehicle.PassengersChance = paxChance;
            }
        }

        /// <summary>
        /// An extension on XAttribute so call sites read attribute.ParseBool(). AggressiveInlining
        /// is only a hint to the JIT.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        private static bool ParseBool(this XAttribute x)
        {
            // Compares the lower-cased text with true, so True and TRUE count, while 1, yes or a
            // value with surrounding spaces reads as false.
            return x.Value.ToLower() == "true";
        }
    }
}
