// Stand-in for the game's item classes: the item database, item data, damage, attacks,
// projectiles, status effects and recipes. Plain fields with plain defaults.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;

public class ObjectDB : MonoBehaviour
{
    public static ObjectDB instance;

    public List<GameObject> m_items = new();
    public List<Recipe> m_recipes = new();
    public List<StatusEffect> m_StatusEffects = new();

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Awake()
    {
        instance = this;
    }

    /// <summary>
    /// Scans m_items by exact name on each call, so a prefab added at any time is found. The game's
    /// ObjectDB instead looks up the name's hash in a table it fills when it registers its items,
    /// so there a later addition is found only once that table is rebuilt.
    /// </summary>
    public GameObject GetItemPrefab(string name) => m_items.FirstOrDefault(item => item != null && item.name == name);

    public StatusEffect GetStatusEffect(int nameHash) =>
        m_StatusEffects.FirstOrDefault(se => se != null && se.name.GetStableHashCode() == nameHash);
}

public class Recipe : ScriptableObject
{
    public ItemDrop m_item;
    public int m_amount = 1;
    public bool m_enabled = true;
    public float m_qualityResultAmountMultiplier = 1f;
    public CraftingStation m_craftingStation;
    public int m_minStationLevel = 1;
    public bool m_requireOnlyOneIngredient;
    public Piece.Requirement[] m_resources = Array.Empty<Piece.Requirement>();
}

public class StatusEffect : ScriptableObject
{
}

public class ItemDrop : MonoBehaviour
{
    public ItemData m_itemData = new();

    [Serializable]
    public class ItemData
    {
        public SharedData m_shared = new();

        public enum ItemType
        {
            None, Material, Consumable, OneHandedWeapon, Bow, Shield, Helmet, Chest, Ammo, Customization,
            Legs, Hands, Trophy, TwoHandedWeapon, Torch, Misc, Shoulder, Utility, Tool, AttachAtgeir,
            Fish, TwoHandedWeaponLeft, AmmoNonEquipable
        }

        [Serializable]
        public class SharedData
        {
            public string m_name = "";
            public string m_description = "";
            public ItemType m_itemType = ItemType.Misc;
            public int m_maxStackSize = 1;
            public float m_weight = 1f;
            public int m_maxQuality = 1;
            public int m_value;
            public bool m_teleportable = true;
            public float m_maxDurability;
            public float m_durabilityPerLevel;
            public float m_movementModifier;
            public float m_blockPower;
            public float m_blockPowerPerLevel;
            public float m_deflectionForce;
            public float m_deflectionForcePerLevel;
            public float m_timedBlockBonus;
            public float m_armor;
            public float m_armorPerLevel;
            public List<HitData.DamageModPair> m_damageModifiers = new();
            public int m_toolTier;
            public float m_food;
            public float m_foodStamina;
            public float m_foodEitr;
            public float m_foodBurnTime;
            public float m_foodRegen;
            public float m_eitrRegenModifier;
            public float m_homeItemsStaminaModifier;
            public float m_heatResistanceModifier;
            public float m_jumpStaminaModifier;
            public float m_attackStaminaModifier;
            public float m_blockStaminaModifier;
            public float m_dodgeStaminaModifier;
            public float m_swimStaminaModifier;
            public float m_sneakStaminaModifier;
            public float m_runStaminaModifier;
            public StatusEffect m_consumeStatusEffect;
            public StatusEffect m_equipStatusEffect;
            public StatusEffect m_attackStatusEffect;
            public float m_attackStatusEffectChance;
            public HitData.DamageTypes m_damages;
            public HitData.DamageTypes m_damagesPerLevel;
            public float m_attackForce;
            public float m_backstabBonus;
            public Attack m_attack = new();
            public float m_aiAttackRange;
            public float m_aiAttackRangeMin;
            public float m_aiAttackInterval;
            public float m_aiAttackMaxAngle;
            public PieceTable m_buildPieces;
        }
    }
}

[Serializable]
public class Attack
{
    public float m_attackStamina;
    public float m_attackEitr;
    public float m_attackHealth;
    public float m_attackHealthPercentage;
    public float m_speedFactor;
    public float m_damageMultiplier = 1f;
    public float m_forceMultiplier = 1f;
    public float m_staggerMultiplier = 1f;
    public float m_attackRange;
    public float m_attackHeight;
    public float m_attackAngle;
    public float m_attackRayWidth;
    public GameObject m_attackProjectile;
    public int m_projectiles = 1;
}

public class Projectile : MonoBehaviour
{
    public float m_aoe;
    public GameObject m_spawnOnHit;
    public int m_spawnCount = 1;
}

public class Aoe : MonoBehaviour
{
    public float m_radius;
    public bool m_scaleDamageByDistance;
    public string m_statusEffect = "";
    public bool m_hitOwner;
    public bool m_hitFriendly;
    public bool m_hitEnemy;
    public bool m_hitCharacters;
    public bool m_hitProps;
}

public class HitData
{
    public enum DamageType { Damage, Blunt, Slash, Pierce, Chop, Pickaxe, Fire, Frost, Lightning, Poison, Spirit }

    public enum DamageModifier { Normal, Resistant, Weak, Immune, Ignore, VeryResistant, VeryWeak, SlightlyResistant, SlightlyWeak }

    [Serializable]
    public struct DamageModPair
    {
        public DamageType m_type;
        public DamageModifier m_modifier;
    }

    [Serializable]
    public struct DamageTypes
    {
        public float m_damage, m_blunt, m_slash, m_pierce, m_chop, m_pickaxe, m_fire, m_frost, m_lightning, m_poison, m_spirit;
    }

    [Serializable]
    public struct DamageModifiers
    {
        public DamageModifier m_blunt, m_slash, m_pierce, m_chop, m_pickaxe, m_fire, m_frost, m_lightning, m_poison, m_spirit;
    }
}
