// Stand-in for the game's characters: Character, Humanoid, Player, their AI, taming and drops.
// Plain fields; ApplySlide slides a character on a steep slope, SetControls keeps its input.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public class Heightmap : MonoBehaviour
{
    [Flags]
    public enum Biome
    {
        None = 0, Meadows = 1, Swamp = 2, Mountain = 4, BlackForest = 8, Plains = 16, AshLands = 32,
        DeepNorth = 64, Ocean = 256, Mistlands = 512
    }
}

public class Character : MonoBehaviour
{
    public enum Faction
    {
        Players, AnimalsVeg, ForestMonsters, Undead, Demon, MountainMonsters, SeaMonsters, PlainsMonsters,
        Boss, MistlandsMonsters, Dverger, PlayerSpawned, TrainingDummy
    }

    public string m_name = "";
    public Faction m_faction;
    public float m_health;
    public float m_crouchSpeed;
    public float m_walkSpeed;
    public float m_speed;
    public float m_turnSpeed;
    public float m_runSpeed;
    public float m_runTurnSpeed;
    public float m_acceleration;
    public float m_jumpForce;
    public float m_jumpForceForward;
    public float m_jumpForceTiredFactor;
    public float m_jumpStaminaUsage;
    public float m_airControl;
    public bool m_canSwim;
    public float m_swimDepth;
    public float m_swimSpeed;
    public float m_swimTurnSpeed;
    public float m_swimAcceleration;
    public bool m_tolerateWater;
    public bool m_tolerateFire;
    public bool m_tolerateSmoke;
    public bool m_tolerateTar;
    public HitData.DamageModifiers m_damageModifiers;

    /// <summary>The tame state the game keeps for this character.</summary>
    public bool m_tamed;
    public Vector3 m_groundNormal = Vector3.up;
    public float m_slippage;
    public bool m_sliding;
    public bool m_wallRunning;

    public bool IsTamed() => m_tamed;

    /// <summary>On ground steeper than about 40 degrees the character slides down and gains slippage.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void ApplySlide(float dt, ref Vector3 currentVel, Vector3 bodyVel, bool running)
    {
        m_sliding = m_groundNormal.y < 0.75f;
        m_slippage = m_sliding ? Math.Min(1f, m_slippage + dt) : 0f;
        if (m_sliding)
            currentVel += new Vector3(m_groundNormal.x, 0f, m_groundNormal.z) * (m_slippage * 10f);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool CanWallRun() => false;
}

public class Humanoid : Character
{
}

public class Player : Humanoid
{
    public static Player m_localPlayer;

    public PieceTable m_buildPieces;
    public Vector3 m_moveDir;
    public bool m_attack, m_attackHold, m_secondaryAttack, m_block, m_blockHold, m_jump, m_crouch, m_run, m_autoRun;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SetControls(Vector3 movedir, bool attack, bool attackHold, bool secondaryAttack, bool block, bool blockHold, bool jump, bool crouch, bool run, bool autoRun)
    {
        m_moveDir = movedir;
        m_attack = attack;
        m_attackHold = attackHold;
        m_secondaryAttack = secondaryAttack;
        m_block = block;
        m_blockHold = blockHold;
        m_jump = jump;
        m_crouch = crouch;
        m_run = run;
        m_autoRun = autoRun;
    }

    public void SetPlaceMode(PieceTable buildPieces) => m_buildPieces = buildPieces;
}

public class BaseAI : MonoBehaviour
{
    public float m_viewRange;
    public float m_viewAngle;
    public float m_hearRange;
    public bool m_mistVision;
    public bool m_aggravatable;
    public bool m_avoidFire;
    public bool m_afraidOfFire;
    public bool m_avoidWater;
}

public class MonsterAI : BaseAI
{
    public float m_alertRange;
    public float m_fleeIfLowHealth;
    public float m_maxChaseDistance;
    public bool m_attackPlayerObjects;
    public bool m_enableHuntPlayer;
    public bool m_circulateWhileCharging;
}

public class Tameable : MonoBehaviour
{
    public float m_fedDuration;
    public float m_tamingTime;
    public bool m_startsTamed;
}

public class CharacterDrop : MonoBehaviour
{
    public List<Drop> m_drops = new();

    [Serializable]
    public class Drop
    {
        public GameObject m_prefab;
        public int m_amountMin = 1;
        public int m_amountMax = 1;
        public float m_chance;
        public bool m_onePerPlayer;
        public bool m_levelMultiplier;
    }
}
