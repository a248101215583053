/*
 * Drives the plugin's version-check RPC over a loopback socket pair, with the test playing the
 * remote side through a ZRpc that records what it receives. As server, the game sends its version
 * on connect. It disconnects a peer that answers with another version, and it validates a peer
 * that answers with the same one. It forgets a validated peer once that peer disconnects. As
 * client, a mismatch is kept and shown on the main menu's connection-failed panel.
 */
using System.Collections.Generic;
using LoTRStuff;
using UnityEngine;
using Xunit;

public class VersionCheckTests
{
    /// <summary>Connects a peer of this game to the other side, played by the test.</summary>
    private static (ZNetPeer Peer, ZRpc Other, List<string> Received) Connect()
    {
        // The game's end is named "this-game", which is the name the disconnect log line reports.
        var (ours, theirs) = ZLoopbackSocket.CreatePair("this-game", "other-side");
        ZRpc other = new(theirs);
        List<string> received = new();
        other.Register("LoTRStuff_VersionCheck", (rpc, pkg) => received.Add("version " + pkg.ReadString()));
        other.Register("Error", (ZRpc rpc, int error) => received.Add("error " + error));
        ZNetPeer peer = new(ours, false);
        // Registering the new peer makes the game send its version straight away, which is the
        // first thing recorded below.
        ZNet.instance.OnNewConnection(peer);
        return (peer, other, received);
    }

    private static void SendVersion(ZRpc rpc, string version)
    {
        ZPackage pkg = new();
        pkg.Write(version);
        rpc.Invoke("LoTRStuff_VersionCheck", pkg);
    }

    [Fact]
    public void Server_SendsItsVersion_DisconnectsOtherVersions_ValidatesSameOnes_ForgetsDisconnectedPeers()
    {
        TestGame.EnsureStarted();
        var (stranger, strangerSide, strangerGot) = Connect();
        Assert.Equal(new[] { "version 1.0.8" }, strangerGot);
        int mark = TestGame.LogMark();
        SendVersion(strangerSide, "1.0.7");
        // A different version gets an Error RPC back and the peer is kept out of ValidatedPeers.
        Assert.Equal(new[] { "version 1.0.8", "error 3" }, strangerGot);
        Assert.DoesNotContain(stranger.m_rpc, RpcHandlers.ValidatedPeers);
        Assert.Contains("Peer (this-game) has incompatible version, disconnecting...", TestGame.LogSince(mark));

        var (friend, friendSide, friendGot) = Connect();
        SendVersion(friendSide, "1.0.8");
        Assert.Equal(new[] { "version 1.0.8" }, friendGot);
        Assert.Contains(friend.m_rpc, RpcHandlers.ValidatedPeers);

        // Disconnecting must remove the peer from ValidatedPeers, which would otherwise keep stale
        // entries.
        ZNet.instance.Disconnect(friend);
        Assert.DoesNotContain(friend.m_rpc, RpcHandlers.ValidatedPeers);
    }

    [Fact]
    public void Client_KeepsTheMismatch_AndShowsItOnTheConnectionFailedPanel()
    {
        TestGame.EnsureStarted();
        // As client, a matching version is only logged, and a mismatch sends nothing back and
        // validates nothing.
        ZNet.instance.m_isServer = false;
        try
        {
            var (peer, serverSide, got) = Connect();
            int mark = TestGame.LogMark();
            SendVersion(serverSide, "1.0.8");
            Assert.Contains("Received same version from server!", TestGame.LogSince(mark));
            SendVersion(serverSide, "2.0.0");
            Assert.Equal(new[] { "version 1.0.8" }, got);
            Assert.DoesNotContain(peer.m_rpc, RpcHandlers.ValidatedPeers);
        }
        finally
        {
            ZNet.instance.m_isServer = true;
        }

        // The panel text names the installed version and the 2.0.0 received earlier, so the client
        // keeps the mismatched version after the RPC.
        ZNet.m_connectionStatus = ZNet.ConnectionStatus.ErrorVersion;
        Host.MainMenu.ShowConnectError();
        Assert.Equal("Incompatible version\nLoTRStuff Installed: 1.0.8\n Needed: 2.0.0", Host.MainMenu.m_connectionFailedError.text);
        Assert.Equal((25f, 15f), (Host.MainMenu.m_connectionFailedError.fontSizeMax, Host.MainMenu.m_connectionFailedError.fontSizeMin));
    }
}
