// Stand-in for Master Audio (DarkTonic.MasterAudio): the namespace is imported by the game but nothing in it is used.
namespace DarkTonic.MasterAudio
{
    public class PlaySoundResult { }
}
