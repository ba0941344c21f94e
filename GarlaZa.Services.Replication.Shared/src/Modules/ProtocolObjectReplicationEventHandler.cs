/*
 * Declares the callback type behind ISubscriber's ProtocolObjectReplicationNotification event.
 */
namespace GarlaZa.Services.Replication.Shared.Modules
{
	/// <summary>
	/// Handlers receive only the event args, with no sender argument.
	/// </summary>
	public delegate void ProtocolObjectReplicationEventHandler(ProtocolObjectEventArgs args);
}
