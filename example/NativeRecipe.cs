using System;
using System.Runtime.InteropServices;

namespace Example
{
    /// <summary>
    /// Does the host program's part: lays a recipe out in native memory below 2 GiB, structure for
    /// structure as Recipe reads it, so that its address fits the 32-bit int that
    /// CodeGenerator.Generate takes. A structure is given as its fields after structSize: uint, int
    /// and IntPtr values; strings and values are written first and their addresses used.
    /// </summary>
    public class NativeRecipe
    {
        const int MemorySize = 1 << 20;
        const int ProtReadWrite = 0x3;
        const int MapPrivateAnonymous = 0x22;

        [DllImport("libc")]
        static extern IntPtr mmap(IntPtr address, UIntPtr length, int protection, int flags, int fd, IntPtr offset);

        IntPtr _memory;
        int _used;

        public NativeRecipe()
        {
            _memory = mmap(new IntPtr(0x20000000), new UIntPtr(MemorySize), ProtReadWrite, MapPrivateAnonymous, -1, IntPtr.Zero);
            if (_memory.ToInt64() == -1 || _memory.ToInt64() + MemorySize > int.MaxValue)
            {
                throw new OutOfMemoryException("no native memory below 2 GiB for the recipe");
            }
        }

        /// <summary>
        /// Two steps from the given library with values of several VARIANT types, a link from the
        /// second step to the first, one input and one output.
        /// </summary>
        public IntPtr LayExample(string library)
        {
            return Recipe(
                new object[][] {
                    Template(library, "Acquire Image",
                        new object[][] { Value("Camera", "cam0"), Value("Exposure", 2.5), Value("Buffers", 3) },
                        new object[0][]),
                    Template(library, "Threshold",
                        new object[][] { Value("Minimum", 128u), Value("Invert", true) },
                        new object[][] { Link("Source Image", "Image", 0) })
                },
                new object[][] { Parameter("Camera Name", "Camera", 0) },
                new object[][] { Parameter("Mask", "Image", 1) });
        }

        public IntPtr Recipe(object[][] templates, object[][] inputs, object[][] outputs)
        {
            return Array(new object[][] { new object[] {
                Array(templates), Array(outputs), Array(inputs),
                (uint)templates.Length, (uint)outputs.Length, (uint)inputs.Length } });
        }

        public object[] Template(string library, string name, object[][] values, object[][] links)
        {
            return new object[] { String(library), String(name), Array(values), Array(links), (uint)values.Length, (uint)links.Length };
        }

        public object[] Value(string name, object value)
        {
            // a VARIANT is 16 bytes in a 32-bit process and 24 in a 64-bit one
            IntPtr variant = Allocate(8 + 2 * IntPtr.Size);
            Marshal.GetNativeVariantForObject(value, variant);
            return new object[] { String(name), variant };
        }

        public object[] Link(string name, string fromLinkName, int fromLinkTemplateIndex)
        {
            return new object[] { String(fromLinkName), fromLinkTemplateIndex, String(name) };
        }

        public object[] Parameter(string name, string linkName, uint templateIndex)
        {
            return new object[] { String(name), String(linkName), templateIndex };
        }

        IntPtr String(string text)
        {
            IntPtr address = Allocate(2 * (text.Length + 1));
            Marshal.Copy((text + "\0").ToCharArray(), 0, address, text.Length + 1);
            return address;
        }

        // Writes the structures back to back, each beginning with its size and each field at its
        // natural alignment, as a C compiler lays them out; returns the first one's address.
        IntPtr Array(object[][] structures)
        {
            IntPtr first = Allocate(0);
            foreach (object[] fields in structures)
            {
                int start = _used;
                _used += 4;
                foreach (object field in fields)
                {
                    if (field is IntPtr)
                    {
                        Marshal.WriteIntPtr(Allocate(IntPtr.Size), (IntPtr)field);
                    }
                    else
                    {
                        Marshal.WriteInt32(Allocate(4), field is uint ? unchecked((int)(uint)field) : (int)field);
                    }
                }
                Allocate(0);
                Marshal.WriteInt32(_memory, start, _used - start);
            }
            return first;
        }

        // Takes size bytes at the next multiple of 4 for a 4-byte field, else of the pointer size,
        // so Allocate(0) only aligns.
        IntPtr Allocate(int size)
        {
            int alignment = size == 4 ? 4 : IntPtr.Size;
            _used = (_used + alignment - 1) / alignment * alignment;
            IntPtr address = new IntPtr(_memory.ToInt64() + _used);
            _used += size;
            return address;
        }
    }
}
