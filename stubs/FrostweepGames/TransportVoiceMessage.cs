// Stand-in for the voice chat library's network message (FrostweepGames): the type only.
namespace FrostweepGames.VoicePro.NetworkProviders.Mirror
{
    public struct TransportVoiceMessage : global::Mirror.NetworkMessage
    {
        public byte[] data;
    }
}
