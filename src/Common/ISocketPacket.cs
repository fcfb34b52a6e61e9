namespace Renlaza.AVS.Common.Interfaces.Communication
{
    /// <summary>
    /// A socket packet of a client connection.
    /// </summary>
    public interface ISocketPacket
    {
    }
}
