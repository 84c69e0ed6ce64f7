/*
 * Three file access modes: Read is 0, Write 1, Append 2.
 */
namespace ES3Internal
{
    public enum ES3FileMode
    {
        Read,
        Write,
        Append,
    }
}
