using System.Text;
using UnityEngine.Networking;
using UnityEngine.Networking.Match;
using UnityEngine.Networking.Types;
using Xunit;

/// <summary>
/// The matchmaker and relay service the game server stand-in process plays, through two relay clients
/// as two players' hosts would hold them.
/// </summary>
public class RelayTests
{
    static RelayPacket Next(IRelay relay, MatchInfo node)
    {
        RelayPacket packet;
        Assert.True(relay.Receive(node.networkId, node.nodeId, out packet));
        return packet;
    }

    [Fact]
    public void TwoClientsConnectExchangeDataAndDisconnect()
    {
        using (var server = new ServerProcess())
        {
            IRelay hosting = new HttpRelay(server.Url), joining = new HttpRelay(server.Url);
            MatchInfo host = hosting.CreateMatch("pool1", true, "secret");
            string failure;
            Assert.Null(joining.JoinMatch(host.networkId, "wrong", out failure));
            Assert.Equal("Wrong password", failure);
            MatchInfo peer = joining.JoinMatch(host.networkId, "secret", out failure);
            Assert.Contains(joining.ListMatches("pool", false), m => m.networkId == host.networkId);

            NodeID hostNode;
            Assert.Equal(NetworkError.Timeout, joining.Open(peer.networkId, peer.nodeId, peer.accessToken, false, out hostNode));
            Assert.Equal(NetworkError.Ok, hosting.Open(host.networkId, host.nodeId, host.accessToken, true, out hostNode));
            Assert.Equal(NetworkError.Ok, joining.Open(peer.networkId, peer.nodeId, peer.accessToken, false, out hostNode));
            Assert.Equal(host.nodeId, hostNode);
            Assert.Equal(NetworkEventType.ConnectEvent, Next(hosting, host).type);
            Assert.Equal(NetworkEventType.ConnectEvent, Next(joining, peer).type);

            joining.Send(peer.networkId, peer.nodeId, hostNode, 0, Encoding.UTF8.GetBytes("break"));
            hosting.Send(host.networkId, host.nodeId, peer.nodeId, 0, Encoding.UTF8.GetBytes("shot 1"));
            hosting.Send(host.networkId, host.nodeId, peer.nodeId, 0, Encoding.UTF8.GetBytes("shot 2"));
            RelayPacket data = Next(hosting, host);
            Assert.Equal((NetworkEventType.DataEvent, peer.nodeId, "break"), (data.type, data.from, Encoding.UTF8.GetString(data.data)));
            Assert.Equal("shot 1", Encoding.UTF8.GetString(Next(joining, peer).data));
            Assert.Equal("shot 2", Encoding.UTF8.GetString(Next(joining, peer).data));

            // The joiner hangs up; the host leaving then ends the match.
            joining.Disconnect(peer.networkId, peer.nodeId, hostNode);
            RelayPacket hangUp = Next(hosting, host), none;
            Assert.Equal((NetworkEventType.DisconnectEvent, peer.nodeId), (hangUp.type, hangUp.from));
            Assert.False(hosting.Receive(host.networkId, host.nodeId, out none));
            hosting.Close(host.networkId, host.nodeId);
            Assert.Empty(joining.ListMatches("pool", false));
        }
    }
}
