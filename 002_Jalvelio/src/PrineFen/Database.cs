/*
 * Loads the game's data from XML content in one LoadContent call and serves it by id to the rest
 * of the game. LoadContent indexes every list into a dictionary, attaches icon textures to the
 * loaded entries, builds the damage-icon tables, map previews and songs, and then fills the
 * recruit list. The id lookups, the map helpers and the equipment helpers all read what
 * LoadContent built, so it must run before any of them. Recruit generation and random equipment
 * share the database's own generator and a running recruit id counter.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Media;
using IsoMapEditor.Classes;
using ValsaRel;

namespace PrineFen
{
    /// <summary>
    /// The game data: classes, skills, equipment, states, elements, sequences, animations, tilesets, maps,
    /// campaign and names, loaded from the XML content, with the textures and songs they use.
    /// </summary>
    public class Database
    {
        /// <summary>
        /// The built-in maps (ids below 500).
        /// </summary>
        public class MapProject
        {
            public List<Map> maps;
        }

        /// <summary>
        /// MapData chooses its search list by this boundary: an id below it searches the built-in
        /// maps, and any other id searches customMaps.
        /// </summary>
        public const int CustomMapFirstId = 500;
        /// <summary>
        /// This is the key of the random map's picture in mapPreviews, which MapPreview also falls
        /// back to for any id it lacks.
        /// </summary>
        private const int RandomMapId = -1;
        /// <summary>
        /// At load, each class in GameValues.availableClasses gets this many recruits.
        /// </summary>
        private const int RecruitsPerClass = 2;
        /// <summary>
        /// The limit is compared with &lt;=, so at level 2 an item priced exactly 300 still
        /// qualifies.
        /// </summary>
        private const int PricePerLevel = 150; // Random equipment of a level costs at most this much per level

        /// <summary>
        /// The game is used for the loading status text and the dbLoaded flag, and it is handed to
        /// every generated Character.
        /// </summary>
        private Jalvelio game;

        public List<SkillData> skills;
        public List<StateData> states;
        public List<ElementData> elements;
        public List<TilesetData> tilesets;
        /// <summary>
        /// The recruit list is filled in LoadContent; ReplaceRecruit later overwrites entries in
        /// place, so the list keeps its length and order.
        /// </summary>
        public List<Character> recruits;
        /// <summary>
        /// The list starts empty; MapData searches it for ids of 500 and above.
        /// </summary>
        public List<Map> customMaps;
        public MapProject project;

        public List<string> maleNames;
        public List<string> femaleNames;
        public List<string> partyNames;

        public List<Song> battleSongs;
        public List<Song> menuSongs;
        public Song resultsSong;

        /// <summary>
        /// The outer index is health minus 1 (1 to 4) and the inner index is the remaining value (0
        /// to health minus 1); for example, [3][2] is picture "4-2".
        /// </summary>
        public List<List<Texture2D>> equipDmgIcons;
        /// <summary>
        /// The outer index is the old fill (0 to 3) and the inner index is newFill minus fill minus
        /// 1; for example, [1][2] is picture "1-4".
        /// </summary>
        public List<List<Texture2D>> stateDmgIcons;

        /// <summary>
        /// This list includes id 0 (bare hands), which the random and shop helpers skip explicitly.
        /// </summary>
        private List<WeaponData> weapons;
        private List<ProtectionData> protections;
        private CampaignData campaignData;

        /// <summary>
        /// The dictionaries stay null until LoadContent runs; Dictionary.Add throws on a duplicate
        /// id, which stops the load.
        /// </summary>
        private Dictionary<int, CharacterClassData> characterClassById;
        private Dictionary<int, SkillData> skillById;
        private Dictionary<int, WeaponData> weaponById;
        private Dictionary<int, ProtectionData> protectionById;
        private Dictionary<int, StateData> stateById;
        private Dictionary<int, SequenceData> sequenceById;
        private Dictionary<int, AnimationData> skillAnimationById;
        private Dictionary<int, AnimationData> stateAnimationById;
        private Dictionary<int, ProjectileData> projectileById;
        private Dictionary<int, DestructibleData> destructibleById;
        private Dictionary<int, TilesetData> tilesetById;
        private Dictionary<int, LocationData> locationById;
        /// <summary>
        /// The preview dictionary is created in the constructor, unlike the other dictionaries, so
        /// AddMapPreview can store previews at any time.
        /// </summary>
        private Dictionary<int, Texture2D> mapPreviews;

        /// <summary>
        /// The generator is seeded from the clock's millisecond part, a value from 0 to 999.
        /// </summary>
        private HTRandom rng;
        /// <summary>
        /// The counter starts at 0; each recruit this class creates takes the current value and
        /// then advances it.
        /// </summary>
        private int nextRecruitId;

        public Database(Jalvelio game)
        {
            this.game = game;
            customMaps = new List<Map>();
            mapPreviews = new Dictionary<int, Texture2D>();
            rng = new HTRandom(DateTime.Now.Millisecond);
        }

        #region Loading

        /// <summary>
        /// Loads every data list and what it names, then the recruits, and sets dbLoaded on the game.
        /// </summary>
        public void LoadContent(ContentManager content)
        {
            // game.status is set before each loading phase and cleared at the end.
            game.status = "Loading data...";

            // The classes stay local; after load they are reachable only through
            // characterClassById.
            List<CharacterClassData> characterClasses = content.Load<List<CharacterClassData>>("XML/Data/Classes");
            skills = content.Load<List<SkillData>>("XML/Data/Skills");
            weapons = content.Load<List<WeaponData>>("XML/Data/Weapons");
            protections = content.Load<List<ProtectionData>>("XML/Data/Protections");
            states = content.Load<List<StateData>>("XML/Data/States");
            elements = content.Load<List<ElementData>>("XML/Data/Elements");
            List<SequenceData> sequences = content.Load<List<SequenceData>>("XML/Data/Sequences");
            List<AnimationData> skillAnimations = content.Load<List<AnimationData>>("XML/Data/SkillAnimations");
            List<AnimationData> stateAnimations = content.Load<List<AnimationData>>("XML/Data/StateAnimations");
            List<ProjectileData> projectiles = content.Load<List<ProjectileData>>("XML/Data/Projectiles");
            List<DestructibleData> destructibles = content.Load<List<DestructibleData>>("XML/Data/Destructibles");
            tilesets = content.Load<List<TilesetData>>("XML/Data/Tilesets");
            project = new MapProject();
            project.maps = content.Load<List<Map>>("XML/Data/Maps");
            campaignData = content.Load<CampaignData>("XML/Data/Campaign");
            maleNames = content.Load<List<string>>("XML/Data/MaleNames");
            femaleNames = content.Load<List<string>>("XML/Data/FemaleNames");
            partyNames = content.Load<List<string>>("XML/Data/PartyNames");

            // These sorts give the public states and elements lists a stable order, by id and by
            // element value; the dictionaries built below do not depend on that order.
            states.Sort(delegate(StateData a, StateData b) { return a.id.CompareTo(b.id); });
            elements.Sort(delegate(ElementData a, ElementData b) { return a.element.CompareTo(b.element); });

            // Each loop below keys its entries by id; an id that appears twice in one XML list
            // makes Add throw, and dbLoaded is then never set.
            characterClassById = new Dictionary<int, CharacterClassData>();
            foreach (CharacterClassData data in characterClasses)
                characterClassById.Add(data.id, data);
            skillById = new Dictionary<int, SkillData>();
            foreach (SkillData data in skills)
                skillById.Add(data.id, data);
            weaponById = new Dictionary<int, WeaponData>();
            foreach (WeaponData data in weapons)
                weaponById.Add(data.id, data);
            protectionById = new Dictionary<int, ProtectionData>();
            foreach (ProtectionData data in protections)
                protectionById.Add(data.id, data);
            stateById = new Dictionary<int, StateData>();
            foreach (StateData data in states)
                stateById.Add(data.id, data);
            sequenceById = new Dictionary<int, SequenceData>();
            foreach (SequenceData data in sequences)
                sequenceById.Add(data.id, data);
            skillAnimationById = new Dictionary<int, AnimationData>();
            foreach (AnimationData data in skillAnimations)
                skillAnimationById.Add(data.id, data);
            stateAnimationById = new Dictionary<int, AnimationData>();
            foreach (AnimationData data in stateAnimations)
                stateAnimationById.Add(data.id, data);
            projectileById = new Dictionary<int, ProjectileData>();
            foreach (ProjectileData data in projectiles)
                projectileById.Add(data.id, data);
            destructibleById = new Dictionary<int, DestructibleData>();
            foreach (DestructibleData data in destructibles)
                destructibleById.Add(data.id, data);
            tilesetById = new Dictionary<int, TilesetData>();
            foreach (TilesetData data in tilesets)
                tilesetById.Add(data.id, data);
            locationById = new Dictionary<int, LocationData>();
            // Locations come from the campaign data loaded above, so that content must load before
            // this loop.
            foreach (LocationData data in campaignData.locations)
                locationById.Add(data.id, data);

            game.status = "Loading icons...";
            // Icons load after indexing; the path is a folder prefix plus each entry's iconName,
            // and weapons and protections share the Items folder.
            foreach (SkillData data in skills)
                data.icon = content.Load<Texture2D>("Resources/Icons/Skills/" + data.iconName);
            foreach (WeaponData data in weapons)
                data.icon = content.Load<Texture2D>("Resources/Icons/Items/" + data.iconName);
            foreach (ProtectionData data in protections)
                data.icon = content.Load<Texture2D>("Resources/Icons/Items/" + data.iconName);
            foreach (StateData data in states)
                data.icon = content.Load<Texture2D>("Resources/Icons/States/" + data.iconName);
            foreach (ElementData data in elements)
                data.icon = content.Load<Texture2D>("Resources/Icons/Elements/" + data.iconName);

            // For example, health 1 loads only "1-0", and health 4 loads "4-0" to "4-3": ten
            // textures in total.
            equipDmgIcons = new List<List<Texture2D>>();
            for (int health = 1; health <= 4; health++)
            {
                List<Texture2D> icons = new List<Texture2D>();
                for (int remaining = 0; remaining < health; remaining++)
                    icons.Add(content.Load<Texture2D>("Resources/Pictures/EquipDamage/" + health + "-" + remaining));
                equipDmgIcons.Add(icons);
            }
            stateDmgIcons = new List<List<Texture2D>>();
            // For example, fill 0 loads "0-1" to "0-4", and fill 3 loads only "3-4": ten textures
            // in total.
            for (int fill = 0; fill < 4; fill++)
            {
                List<Texture2D> icons = new List<Texture2D>();
                for (int newFill = fill + 1; newFill <= 4; newFill++)
                    icons.Add(content.Load<Texture2D>("Resources/Pictures/StateDamage/" + fill + "-" + newFill));
                stateDmgIcons.Add(icons);
            }

            game.status = "Loading maps...";
            // The random map's picture is stored under -1 first, so MapPreview has a fallback;
            // then each built-in map's picture is stored under its id.
            mapPreviews[RandomMapId] = content.Load<Texture2D>("Resources/Pictures/Maps/Random");
            foreach (Map map in project.maps)
                mapPreviews[map.id] = content.Load<Texture2D>("Resources/Pictures/Maps/" + map.id);

            game.status = "Loading music...";
            // Each song list holds a single entry.
            menuSongs = new List<Song>();
            menuSongs.Add(content.Load<Song>("Resources/Music/Menu"));
            battleSongs = new List<Song>();
            battleSongs.Add(content.Load<Song>("Resources/Music/Battle"));
            resultsSong = content.Load<Song>("Resources/Music/Results");

            game.status = "Loading recruits...";
            recruits = new List<Character>();
            // Recruits are generated only after every lookup table exists, because GenerateRecruit
            // reads characterClassById.
            foreach (int classId in GameValues.availableClasses)
            {
                for (int i = 0; i < RecruitsPerClass; i++)
                    recruits.Add(GenerateRecruit(rng, nextRecruitId++, classId, 1, rng.Next(4)));
            }

            // The flag is set only once every load above has returned, so an exception anywhere
            // leaves it unset.
            game.status = "";
            game.dbLoaded = true;
        }

        #endregion

        #region Lookups

        /// <summary>
        /// Each lookup indexes its dictionary directly, so an id absent from the data throws
        /// KeyNotFoundException instead of returning null.
        /// </summary>
        public CharacterClassData CharacterClassData(int id)
        {
            return characterClassById[id];
        }

        public SkillData SkillData(int id)
        {
            return skillById[id];
        }

        /// <summary>
        /// Weapon id 0 is bare hands.
        /// </summary>
        public WeaponData WeaponData(int id)
        {
            // Id 0 is also the value GetRandomWeapon returns when a category has no weapon of its
            // own.
            return weaponById[id];
        }

        /// <summary>
        /// Protection id 0 is no protection.
        /// </summary>
        public ProtectionData ProtectionData(int id)
        {
            return protectionById[id];
        }

        public StateData StateData(int id)
        {
            return stateById[id];
        }

        public SequenceData SequenceData(int id)
        {
            return sequenceById[id];
        }

        public AnimationData SkillAnimationData(int id)
        {
            return skillAnimationById[id];
        }

        public AnimationData StateAnimationData(int id)
        {
            return stateAnimationById[id];
        }

        public ProjectileData ProjectileData(int id)
        {
            return projectileById[id];
        }

        public DestructibleData DestructibleData(int id)
        {
            return destructibleById[id];
        }

        public TilesetData TilesetData(int id)
        {
            return tilesetById[id];
        }

        public LocationData LocationData(int id)
        {
            // Locations are those listed in the loaded campaign data.
            return locationById[id];
        }

        public CampaignData CampaignData()
        {
            // This returns the loaded object itself, so any change a caller makes is seen by every
            // later caller.
            return campaignData;
        }

        #endregion

        #region Maps

        public int DefaultMapsCount()
        {
            // This counts only the built-in maps, not customMaps.
            return project.maps.Count;
        }

        /// <summary>
        /// Built-in maps have ids below 500, custom maps from 500. Null if there is no such map.
        /// </summary>
        public Map MapData(Game game, int id)
        {
            // For example, id 3 is searched in project.maps and id 502 in customMaps; the search
            // is a linear scan by id.
            List<Map> maps = id < CustomMapFirstId ? project.maps : customMaps;
            foreach (Map map in maps)
            {
                if (map.id == id)
                    return map;
            }
            // A missing id gives null rather than an exception, unlike the id lookups.
            return null;
        }

        /// <summary>
        /// The preview of a map; the random map's (id -1) for a map that has none yet.
        /// </summary>
        public Texture2D MapPreview(int id)
        {
            Texture2D preview;
            // A custom map counts only once AddMapPreview has stored its picture; until then it
            // gets the random map's preview.
            if (mapPreviews.TryGetValue(id, out preview))
                return preview;
            // This line needs LoadContent to have stored the -1 entry; before that, the indexer
            // throws.
            return mapPreviews[RandomMapId];
        }

        public void AddMapPreview(int id, Texture2D preview)
        {
            // This replaces any preview already stored under the same id.
            mapPreviews[id] = preview;
        }

        #endregion

        #region Recruits

        /// <summary>
        /// A new character of the class and level, with its default skills and equipment plus random ones, ready to draw.
        /// </summary>
        public Character GenerateRecruit(HTRandom rng, int id, int classId, int level, int rank)
        {
            // The caller supplies the generator, so a caller with a fixed seed gets repeatable
            // characters, as in recruit setup.
            Character character = new Character(game, id, CharacterClassData(classId), level, rank, rng);
            character.Initialize();
            return character;
        }

        /// <summary>
        /// A recruit of the class: one of the recruits, or a new one if none has that class.
        /// </summary>
        public Character RecruitByClassId(int classId)
        {
            // The first recruit of the class is returned, and it stays in the list.
            foreach (Character recruit in recruits)
            {
                if (recruit.characterClass.id == classId)
                    return recruit;
            }
            // The fallback has rank 0 rather than a random rank, and it is not added to recruits.
            return GenerateRecruit(rng, nextRecruitId++, classId, 1, 0);
        }

        /// <summary>
        /// A hired recruit leaves the list; a new recruit of the same class takes its place.
        /// </summary>
        public void ReplaceRecruit(Character recruit)
        {
            // A character not found in the list is ignored, and no id is consumed.
            int index = recruits.IndexOf(recruit);
            if (index < 0)
                return;
            // The replacement takes the same slot, so the other recruits keep their positions.
            recruits[index] = GenerateRecruit(rng, nextRecruitId++, recruit.characterClass.id, 1, rng.Next(4));
        }

        #endregion

        #region Equipment and skills

        /// <summary>
        /// A random weapon of the category (any category for WeaponCategory.All) that a character of the level may have:
        /// priced at most PricePerLevel per level, or the cheapest of the category. Bare hands if the category has none.
        /// </summary>
        public WeaponData GetRandomWeapon(int level, WeaponCategory category, HTRandom rng)
        {
            // For example, at level 2 the limit is 300; weapons of the category priced 100, 250
            // and 400 give candidates 100 and 250, one of which is picked at random.
            List<WeaponData> candidates = new List<WeaponData>();
            WeaponData cheapest = null;
            foreach (WeaponData data in weapons)
            {
                // Id 0 is skipped even for WeaponCategory.All, so bare hands is never a candidate.
                if (data.id == 0 || (category != WeaponCategory.All && data.category != category))
                    continue;
                if (data.price <= PricePerLevel * level)
                    candidates.Add(data);
                // The cheapest is tracked over every matching weapon, not only the candidates; a
                // strict < keeps the first weapon seen among equal prices.
                if (cheapest == null || data.price < cheapest.price)
                    cheapest = data;
            }
            if (candidates.Count > 0)
                return candidates[rng.Next(candidates.Count)];
            // This branch covers low levels, including level 0 where the limit is 0: the cheapest
            // matching weapon is returned even above the limit.
            if (cheapest != null)
                return cheapest;
            // Bare hands is reached only when the category has no weapon other than id 0.
            return WeaponData(0);
        }

        /// <summary>
        /// A random protection of the type (any type for EquipmentType.AllProtections), chosen as GetRandomWeapon does.
        /// Null if the type has none.
        /// </summary>
        public ProtectionData GetRandomProtection(int level, EquipmentType type, HTRandom rng)
        {
            List<ProtectionData> candidates = new List<ProtectionData>();
            ProtectionData cheapest = null;
            foreach (ProtectionData data in protections)
            {
                if (data.id == 0 || (type != EquipmentType.AllProtections && data.type != type))
                    continue;
                if (data.price <= PricePerLevel * level)
                    candidates.Add(data);
                if (cheapest == null || data.price < cheapest.price)
                    cheapest = data;
            }
            if (candidates.Count > 0)
                return candidates[rng.Next(candidates.Count)];
            // Unlike GetRandomWeapon there is no id-0 fallback, so callers must handle a null.
            return cheapest;
        }

        /// <summary>
        /// The weapons sold in shops for the category (every weapon for WeaponCategory.All), bare hands excepted.
        /// </summary>
        public List<WeaponData> ShopWeaponData(WeaponCategory category)
        {
            List<WeaponData> list = new List<WeaponData>();
            foreach (WeaponData data in weapons)
            {
                // Each call builds a new list in the order of the loaded data.
                if (data.id != 0 && (category == WeaponCategory.All || data.category == category))
                    list.Add(data);
            }
            return list;
        }

        /// <summary>
        /// The protections sold in shops for the type (every protection for EquipmentType.AllProtections), "no protection" excepted.
        /// </summary>
        public List<ProtectionData> ShopProtectionData(EquipmentType type)
        {
            List<ProtectionData> list = new List<ProtectionData>();
            foreach (ProtectionData data in protections)
            {
                if (data.id != 0 && (type == EquipmentType.AllProtections || data.type == type))
                    list.Add(data);
            }
            return list;
        }

        /// <summary>
        /// The skills sold in the skills shop for the category (every skill for SkillCategory.All).
        /// </summary>
        public List<SkillData> ShopSkillData(SkillCategory category)
        {
            List<SkillData> list = new List<SkillData>();
            foreach (SkillData data in skills)
            {
                // No id is excluded here, unlike the weapon and protection shops.
                if (category == SkillCategory.All || data.category == category)
                    list.Add(data);
            }
            return list;
        }

        #endregion
    }
}
