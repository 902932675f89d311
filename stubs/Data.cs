// Stand-in for the module launcher's library: the game's skill table, the first 80 skills in the
// game's order.
namespace Gibbed.DwarfFortress.Data
{
    public static class Skills
    {
        public static readonly string[] Names =
        {
            "Mining", "Wood Cutting", "Carpentry", "Engraving", "Masonry",
            "Animal Training", "Animal Caretaking", "Fish Dissection", "Animal Dissection", "Fish Cleaning",
            "Butchery", "Trapping", "Tanning", "Weaving", "Brewing",
            "Alchemy", "Clothesmaking", "Milling", "Threshing", "Cheesemaking",
            "Milking", "Cooking", "Growing", "Herbalism", "Fishing",
            "Furnace Operation", "Strand Extraction", "Weaponsmithing", "Armorsmithing", "Metalsmithing",
            "Gem Cutting", "Gem Setting", "Woodcrafting", "Stonecrafting", "Metalcrafting",
            "Glassmaking", "Leatherworking", "Bone Carving", "Axe", "Sword",
            "Knife", "Mace", "Hammer", "Spear", "Crossbow",
            "Shield", "Armor", "Siege Engineering", "Siege Operation", "Bowyery",
            "Pike", "Lash", "Bow", "Blowgun", "Throwing",
            "Mechanics", "Nature", "Ambush", "Building Design", "Wound Dressing",
            "Diagnostics", "Surgery", "Bone Setting", "Suturing", "Crutch-walking",
            "Wood Burning", "Lye Making", "Soap Making", "Potash Making", "Dyeing",
            "Pump Operation", "Swimming", "Persuasion", "Negotiation", "Judging Intent",
            "Appraisal", "Organization", "Record Keeping", "Lying", "Intimidation",
        };
    }
}
