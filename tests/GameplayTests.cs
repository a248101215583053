/*
 * Tests gameplay patches inside the shared test game. The patches covered are input blocking while
 * UI windows are open, slope and wall-run rules for tamed characters, random idle animation
 * selection and keyboard shortcut state. Each test first calls TestGame.EnsureStarted and then
 * builds its own objects. Time moves forward only through Host.RunFrames, so frame counts stand in
 * for elapsed time in the cooldown and shortcut checks.
 */
using System.Collections.Generic;
using System.Linq;
using BepInEx.Configuration;
using LoTRStuff;
using UnityEngine;
using Xunit;
using Idle = RandomIdleExtended.RandomIdleExtended;

public class GameplayTests
{
    [Fact]
    public void SetControls_OpenWindowsStopMovement_AndAlsoTheInventoryStopsAttacks()
    {
        TestGame.EnsureStarted();
        GameObject ui = new("_UI");
        Chat chat = ui.AddComponent<Chat>();
        Menu menu = ui.AddComponent<Menu>();
        TextInput textInput = ui.AddComponent<TextInput>();
        StoreGui store = ui.AddComponent<StoreGui>();
        Minimap map = ui.AddComponent<Minimap>();
        InventoryGui inventory = ui.AddComponent<InventoryGui>();
        Player player = new GameObject("Player").AddComponent<Player>();
        Vector3 forward = new(0, 0, 1);

        // Every flag is sent as true with a forward direction, so any flag or movement that ends
        // up false or zero was cleared by the player's own control handling.
        void Send() => player.SetControls(forward, true, true, true, true, true, true, true, true, true);
        bool[] Attacks() => new[] { player.m_attack, player.m_attackHold, player.m_secondaryAttack, player.m_block, player.m_blockHold, player.m_crouch };
        bool[] Moves() => new[] { player.m_run, player.m_autoRun, player.m_jump };

        // Each window is open only while Send runs and is closed before the asserts, so every
        // iteration starts with all windows closed and tests one window alone.
        var windows = new (string Name, System.Action<bool> Open)[]
        {
            ("console", open => Console.instance.m_visible = open),
            ("chat", open => chat.m_focused = open),
            ("menu", open => menu.m_visible = open),
            ("text input", open => textInput.m_visible = open),
            ("store", open => store.m_visible = open),
            ("map", open => map.m_largeMapOpen = open),
        };
        foreach (var window in windows)
        {
            window.Open(true);
            Send();
            window.Open(false);
            // For every window listed, both the movement direction and all nine flags must be
            // cleared.
            Assert.True(player.m_moveDir == Vector3.zero, window.Name);
            Assert.All(Moves().Concat(Attacks()), Assert.False);
        }

        // The inventory is handled differently: movement, run, auto-run and jump pass through,
        // while attack, block and crouch are still cleared.
        inventory.m_visible = true;
        Send();
        inventory.m_visible = false;
        Assert.Equal(forward, player.m_moveDir);
        Assert.All(Moves(), Assert.True);
        Assert.All(Attacks(), Assert.False);

        // With no window open, every input reaches the player. This proves the earlier clearing
        // came from the windows and not from Send itself.
        Send();
        Assert.Equal(forward, player.m_moveDir);
        Assert.All(Moves().Concat(Attacks()), Assert.True);
        // The UI components and player are destroyed so they do not stay in the shared scene that
        // later tests use.
        Object.Destroy(ui);
        Object.Destroy(player.gameObject);
    }

    [Fact]
    public void TamedCharacters_KeepTheirVelocityOnSlopes_AndCanAlwaysWallRun()
    {
        TestGame.EnsureStarted();
        // This is a unit normal, since 0.8² + 0.6² = 1, tilted about 53 degrees from straight up
        // (acos 0.6).
        Vector3 steep = new(0.8f, 0.6f, 0f);
        Vector3 velocity = new(1, 0, 0);
        Character wild = new GameObject("wolf").AddComponent<Character>();
        Character tamed = new GameObject("tamed wolf").AddComponent<Character>();
        tamed.m_tamed = true;
        foreach (Character c in new[] { wild, tamed }) c.m_groundNormal = steep;

        Vector3 wildVelocity = velocity, tamedVelocity = velocity;
        // Both characters get the same slope, time value and velocity, so any difference in the
        // results comes only from m_tamed.
        wild.ApplySlide(0.5f, ref wildVelocity, Vector3.zero, false);
        tamed.ApplySlide(0.5f, ref tamedVelocity, Vector3.zero, false);

        // The wild character's velocity is changed, it is marked sliding with slippage 0.5 and it
        // cannot wall run. The tamed one keeps (1,0,0) exactly, has no slippage and is flagged as
        // wall running.
        Assert.NotEqual(velocity, wildVelocity);
        Assert.True(wild.m_sliding);
        Assert.Equal(0.5f, wild.m_slippage);
        Assert.False(wild.CanWallRun());
        Assert.Equal(velocity, tamedVelocity);
        Assert.False(tamed.m_sliding);
        Assert.Equal(0f, tamed.m_slippage);
        Assert.True(tamed.m_wallRunning);
        Assert.True(tamed.CanWallRun());
    }

    [Fact]
    public void RandomIdle_PicksSpecialIdlesAtLoopEnds_AfterItsCooldowns_BaseIdleWhileBusy()
    {
        TestGame.EnsureStarted();
        Animator animator = new GameObject("goblin").AddComponent<Animator>();
        // With four animations, the special idles are 1 to 3 and 0 is the base idle. The attack
        // cooldown is shorter than the movement cooldown.
        Idle idle = new() { m_animations = 4, m_attackCooldown = 1f, m_movementCooldown = 2f };
        float time = 0f;
        // Advances one frame, then feeds the given normalized time and reads back the "idle"
        // parameter the behaviour wrote.
        float Frame(float normalizedTime)
        {
            Host.RunFrames(1);
            idle.OnStateUpdate(animator, new AnimatorStateInfo { normalizedTime = normalizedTime }, 0);
            return animator.GetFloat("idle");
        }
        // Crosses a loop boundary in two frames, for example 0.9 then 1.05 when time is 0. time
        // moves up by 1 on each call, so every call reaches a new loop end.
        float LoopEnd()
        {
            Frame(time + 0.9f);
            time += 1f;
            return Frame(time + 0.05f);
        }

        // OnStateEnter must reset the preset value 3 to the base idle 0, and a mid-loop frame must
        // leave it there.
        animator.SetFloat("idle", 3);
        idle.OnStateEnter(animator, new AnimatorStateInfo { normalizedTime = 0.05f }, 0);
        Assert.Equal(0f, animator.GetFloat("idle"));
        Assert.Equal(0f, Frame(0.5f));

        HashSet<float> picked = new();
        // The set must be exactly {1,2,3}. No loop end may yield the base 0 or anything outside
        // the range, and over 40 draws every special idle has to come up.
        for (int i = 0; i < 40; i++) picked.Add(LoopEnd());
        Assert.Equal(new[] { 1f, 2f, 3f }, picked.OrderBy(v => v));

        // While moving, the base idle is forced. Once moving stops, the next loop end is still 0
        // until the 20 extra frames let the movement cooldown run out.
        animator.SetBool("moving", true);
        Assert.Equal(0f, Frame(time + 0.5f));
        animator.SetBool("moving", false);
        Assert.Equal(0f, LoopEnd());
        Host.RunFrames(20);
        Assert.NotEqual(0f, LoopEnd());

        // Attacking follows the same pattern, and its shorter cooldown is covered by only 10 extra
        // frames.
        animator.SetBool("attacking", true);
        Assert.Equal(0f, Frame(time + 0.5f));
        animator.SetBool("attacking", false);
        Assert.Equal(0f, LoopEnd());
        Host.RunFrames(10);
        Assert.NotEqual(0f, LoopEnd());

        // A base index of -1 means neither entering the state nor a busy update overwrites "idle",
        // so the preset 2 survives.
        Idle keepsValue = new() { m_baseIdleIndex = -1 };
        animator.SetFloat("idle", 2);
        keepsValue.OnStateEnter(animator, new AnimatorStateInfo(), 0);
        animator.SetBool("moving", true);
        keepsValue.OnStateUpdate(animator, new AnimatorStateInfo(), 0);
        Assert.Equal(2f, animator.GetFloat("idle"));
    }

    [Fact]
    public void Shortcuts_AreDownOnTheFrameOfThePress_AndHeldWhileEveryKeyIs()
    {
        TestGame.EnsureStarted();
        // K is the main key and LeftControl the modifier. Pressing K alone must count as neither
        // down nor held.
        KeyboardShortcut shortcut = new(KeyCode.K, KeyCode.LeftControl);
        Input.PressKey(KeyCode.K);
        Assert.False(shortcut.IsKeyDown());
        Assert.False(shortcut.IsKeyHeld());
        Input.ReleaseKey(KeyCode.K);

        // The modifier is pressed a frame early, so on the frame K goes down the shortcut is down
        // and held. On the next frame it is only held, and releasing the modifier ends the hold.
        Input.PressKey(KeyCode.LeftControl);
        Host.RunFrames(1);
        Input.PressKey(KeyCode.K);
        Assert.True(shortcut.IsKeyDown());
        Assert.True(shortcut.IsKeyHeld());
        Host.RunFrames(1);
        Assert.False(shortcut.IsKeyDown());
        Assert.True(shortcut.IsKeyHeld());
        Input.ReleaseKey(KeyCode.LeftControl);
        Assert.False(shortcut.IsKeyHeld());
        Input.ReleaseKey(KeyCode.K);

        // A shortcut bound to KeyCode.None never reports down or held, even when None is
        // "pressed".
        KeyboardShortcut none = new(KeyCode.None);
        Input.PressKey(KeyCode.None);
        Assert.False(none.IsKeyDown());
        Assert.False(none.IsKeyHeld());
        Input.ReleaseKey(KeyCode.None);
    }
}
