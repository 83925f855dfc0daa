/*
 * One named DMX value range of a channel, kept as strings.
 */
#region Using Directives


#endregion

namespace SybeFen
{
    class ChannelSet
    {
       public string from_dmx;
       public string to_dmx;
       public string name;
    }
}
