/*
 * Contract to turn an int cursor into a string and back.
 */
namespace Ixdalin.Intrusion.Api.Application.Services.Cursor
{
    public interface ICursorTransform
    {
        string EncodeInt(int cursorObject);

        int DecodeInt(string cursorValue);
    }
}
