// Stand-in for the game's client structs that the plugin sends chat through: a native UTF-8 string
// and the UI module whose chat box takes a typed line. There is no game here: the chat box decodes
// the line it is given and appends it to a chat log that the host prints and tests read.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace FFXIVClientStructs.FFXIV.Client.System.String
{
    public unsafe struct Utf8String
    {
        public byte* StringPtr;

        /// <summary>A string in native memory holding a copy of the bytes, up to and with their null terminator.</summary>
        public static Utf8String* FromSequence(ReadOnlySpan<byte> sequence)
        {
            var str = (Utf8String*)NativeMemory.AllocZeroed((nuint)sizeof(Utf8String));
            str->StringPtr = (byte*)NativeMemory.AllocZeroed((nuint)sequence.Length + 1);
            sequence.CopyTo(new Span<byte>(str->StringPtr, sequence.Length));
            return str;
        }

        public override string ToString()
        {
            fixed (Utf8String* self = &this)
            {
                return Marshal.PtrToStringUTF8((nint)self->StringPtr) ?? string.Empty;
            }
        }

        public void Dtor(bool free = false)
        {
            fixed (Utf8String* self = &this)
            {
                NativeMemory.Free(self->StringPtr);
                self->StringPtr = null;
                if (free) NativeMemory.Free(self);
            }
        }
    }
}

namespace FFXIVClientStructs.FFXIV.Client.UI
{
    using FFXIVClientStructs.FFXIV.Client.System.String;

    public unsafe struct UIModule
    {
        private static UIModule* instance;

        /// <summary>Every line the chat box was given, in order.</summary>
        public static List<string> ChatLog { get; } = new();

        public static event Action<string>? ChatLineSent;

        public static UIModule* Instance()
        {
            if (instance == null) instance = (UIModule*)NativeMemory.AllocZeroed(1);
            return instance;
        }

        /// <summary>Stands in for the game's chat box: the line is taken as the player typed it.</summary>
        public void ProcessChatBoxEntry(Utf8String* message, nint a4 = 0, bool saveToHistory = false)
        {
            var line = message->ToString();
            ChatLog.Add(line);
            ChatLineSent?.Invoke(line);
        }
    }
}
