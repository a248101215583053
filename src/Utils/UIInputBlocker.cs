using System;
using System.Linq;
using System.Reflection.Emit;
using HarmonyLib;
using UnityEngine;

namespace LoTRStuff.Utils;

/// <summary>
/// Blocks player input when text-input UI elements (console, chat, etc.) are active.
/// </summary>
[HarmonyPatch]
public static class UIInputBlocker
{
    /// <summary>
    /// Returns true if any UI that should block player movement is open.
    /// </summary>
    public static bool IsUIOpen()
    {
        // Any one open UI is enough to block, so the checks can run in any order.
        if (Console.IsVisible())
            return true;

        // Chat blocks only while it has focus; the null check covers the time before Chat exists.
        if (Chat.instance != null && Chat.instance.HasFocus())
            return true;

        if (InventoryGui.IsVisible())
            return true;

        if (Menu.IsVisible())
            return true;

        if (TextInput.IsVisible())
            return true;

        if (StoreGui.IsVisible())
            return true;

        if (Minimap.IsOpen())
            return true;

        return false;
    }

    /// <summary>
    /// Returns true if UI should block movement only (not attacks).
    /// </summary>
    public static bool IsMovementBlockingUIOpen()
    {
        if (Console.IsVisible())
            return true;

        if (Chat.instance != null && Chat.instance.HasFocus())
            return true;

        if (Menu.IsVisible())
            return true;

        if (TextInput.IsVisible())
            return true;

        if (StoreGui.IsVisible())
            return true;

        if (Minimap.IsOpen())
            return true;

        return false;
    }

    /// <summary>
    /// Prefix on Player.SetControls - zeros out movement when UI is open.
    /// </summary>
    [HarmonyPatch(typeof(Player), nameof(Player.SetControls))]
    [HarmonyPrefix]
    [HarmonyPriority(Priority.First)]
    static void SetControls_Prefix(ref Vector3 movedir, ref bool attack, ref bool attackHold, ref bool secondaryAttack, ref bool block, ref bool blockHold, ref bool jump, ref bool crouch, ref bool run, ref bool autoRun)
    {
        // Movement and attack are checked separately: with only the inventory open, movement
        // passes through but attack, block and crouch are cleared.
        if (IsMovementBlockingUIOpen())
        {
            movedir = Vector3.zero;
            run = false;
            autoRun = false;
            jump = false;
        }

        if (IsUIOpen())
        {
            attack = false;
            attackHold = false;
            secondaryAttack = false;
            block = false;
            blockHold = false;
            crouch = false;
        }
    }
}
