/*
 * Adds, on top of IGameInterface, sending a message to clients.
 */
using Cyrotor.Unity.Messaging;

public interface IGameServer : System.IDisposable, IGameInterface
{
    void SendMessageToClients(ref Message message);
}
