// Stand-in for the game's network: the session, its peers, remote calls and packages. Two ends
// of a connection live in one process: Invoke on one ZRpc runs the handler that the other end
// registered under that name, with the arguments packed in a ZPackage.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using UnityEngine;

public class ZPackage
{
    private readonly MemoryStream m_stream = new();
    private readonly BinaryWriter m_writer;
    private readonly BinaryReader m_reader;

    public ZPackage()
    {
        m_writer = new BinaryWriter(m_stream);
        m_reader = new BinaryReader(m_stream);
    }

    public ZPackage(byte[] data) : this()
    {
        m_writer.Write(data);
        m_stream.Position = 0;
    }

    public void Write(int data) => m_writer.Write(data);

    public void Write(string data) => m_writer.Write(data);

    public void Write(ZPackage pkg)
    {
        byte[] data = pkg.GetArray();
        m_writer.Write(data.Length);
        m_writer.Write(data);
    }

    public int ReadInt() => m_reader.ReadInt32();

    public string ReadString() => m_reader.ReadString();

    public ZPackage ReadPackage() => new(m_reader.ReadBytes(m_reader.ReadInt32()));

    public byte[] GetArray() => m_stream.ToArray();
}

public interface ISocket
{
    string GetHostName();

    void Send(ZPackage pkg);
}

/// <summary>One end of an in-process connection; what it sends arrives at its other end.</summary>
public class ZLoopbackSocket : ISocket
{
    private readonly string m_hostName;
    private ZLoopbackSocket m_other;
    internal ZRpc m_receiver;

    private ZLoopbackSocket(string hostName) => m_hostName = hostName;

    public static (ZLoopbackSocket, ZLoopbackSocket) CreatePair(string hostNameA, string hostNameB)
    {
        ZLoopbackSocket a = new(hostNameA), b = new(hostNameB);
        a.m_other = b;
        b.m_other = a;
        return (a, b);
    }

    public string GetHostName() => m_hostName;

    public void Send(ZPackage pkg) => m_other.m_receiver?.Receive(new ZPackage(pkg.GetArray()));
}

public class ZRpc
{
    public ISocket m_socket;
    private readonly Dictionary<int, Action<ZRpc, ZPackage>> m_functions = new();

    public ZRpc(ISocket socket)
    {
        m_socket = socket;
        if (socket is ZLoopbackSocket loopback) loopback.m_receiver = this;
    }

    public void Register(string name, Action<ZRpc, ZPackage> f) => m_functions[name.GetStableHashCode()] = (rpc, pkg) => f(rpc, pkg.ReadPackage());

    public void Register(string name, Action<ZRpc, int> f) => m_functions[name.GetStableHashCode()] = (rpc, pkg) => f(rpc, pkg.ReadInt());

    public void Invoke(string method, params object[] parameters)
    {
        ZPackage pkg = new();
        pkg.Write(method.GetStableHashCode());
        foreach (object parameter in parameters)
        {
            switch (parameter)
            {
                case int i: pkg.Write(i); break;
                case string s: pkg.Write(s); break;
                case ZPackage p: pkg.Write(p); break;
                default: throw new ArgumentException("Unsupported RPC parameter: " + parameter);
            }
        }
        m_socket.Send(pkg);
    }

    internal void Receive(ZPackage pkg)
    {
        int hash = pkg.ReadInt();
        if (m_functions.TryGetValue(hash, out Action<ZRpc, ZPackage> f))
            f(this, pkg);
    }
}

public class ZNetPeer
{
    public ZRpc m_rpc;

    /// <summary>
    /// The server flag is ignored in this stub, while the game's peer keeps it.
    /// </summary>
    public ZNetPeer(ISocket socket, bool server) => m_rpc = new ZRpc(socket);
}

public class ZNet : MonoBehaviour
{
    public enum ConnectionStatus { None, Connecting, Connected, ErrorVersion, ErrorDisconnected, ErrorConnectFailed, ErrorPassword }

    public static ZNet instance;
    public static ConnectionStatus m_connectionStatus;

    public bool m_isServer;
    public List<ZNetPeer> m_peers = new();

    private void Awake() => instance = this;

    public bool IsServer() => m_isServer;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnNewConnection(ZNetPeer peer)
    {
        // Only the Error handler is registered here, and its int argument becomes
        // m_connectionStatus. The game's ZNet registers many more remote calls on a new peer.
        m_peers.Add(peer);
        peer.m_rpc.Register("Error", RPC_Error);
    }

    private void RPC_Error(ZRpc rpc, int error) => m_connectionStatus = (ConnectionStatus)error;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Disconnect(ZNetPeer peer) => m_peers.Remove(peer);
}
