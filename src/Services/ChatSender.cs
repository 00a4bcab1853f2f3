/*
 * Sends one chat line into the game: SendMessage checks and UTF-8 encodes the text, then
 * SendMessageUnsafe wraps the bytes in a native string, submits it through the UI module's chat
 * box entry and frees it.
 */
using System;
using System.Text;
using Dalamud.Memory;
using FFXIVClientStructs.FFXIV.Client.System.String;
using FFXIVClientStructs.FFXIV.Client.UI;

namespace BartenderHelper.Services;

public class ChatSender
{
    private static unsafe void SendMessageUnsafe(byte[] message)
    {
        var uiModule = UIModule.Instance();

        var payload = Utf8String.FromSequence(MemoryHelper.NullTerminate(message));

        uiModule->ProcessChatBoxEntry(payload, IntPtr.Zero, false);

        // Frees the native string that FromSequence allocated.
        payload->Dtor(true);
    }

    public static void SendMessage(string message)
    {
        if (string.IsNullOrWhiteSpace(message)) return;

        var bytes = Encoding.UTF8.GetBytes(message);
        if (bytes.Length == 0) return;
        // Blank text or an empty encoding returns silently, while text over 500 encoded bytes
        // throws instead of being sent.
        if (bytes.Length > 500) throw new ArgumentException("Message exceeds maximum 500 byte limit for chat dispatch.", nameof(message));

        SendMessageUnsafe(bytes);
    }
}
