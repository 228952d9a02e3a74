/*
 * Clipboard text access with both blocking and async forms. The token defaults to
 * default(CancellationToken), which never cancels.
 */
using System.Threading;
using System.Threading.Tasks;

namespace BELRIRA.Core.Clipboard
{
    public interface IClipboard
    {
        Task<string> GetTextAsync(CancellationToken cancellation = default(CancellationToken));
        string GetText();
        Task SetTextAsync(string text, CancellationToken cancellation = default(CancellationToken));
        void SetText(string text);
    }
}
