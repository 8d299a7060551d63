/*
 * Serializes a value-type instance into the underlying stream. With alignment, the struct is
 * marshalled to its native layout, padding included, and those bytes are written unchanged.
 * Without alignment, each public field is written in turn with the BinaryWriter overload for its
 * type, and nested structs are handled the same way recursively. Reference-type arguments write
 * nothing.
 */
using System;
using System.Text;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;

namespace Common
{
    public class StructBinaryWriter : BinaryWriter
    {
        public StructBinaryWriter(Stream output)
            : base(output)
        {
        }

        public StructBinaryWriter(Stream output, Encoding encoding)
            : base(output, encoding)
        {
        }

        //非align方式的serialize
        public void WriteStructure(object st, bool alignment)
        {
            Type structType = st.GetType();
            // Reference types are skipped without error, including array or class fields reached
            // through the recursion below.
            if (!structType.IsValueType)
            {
                return;
            }
            if (alignment)
            {
                WriteWithAlignment(st);
                return;
            }

            // Only public fields are written, in the order reflection returns them; private fields
            // are left out.
            FieldInfo[] infos = structType.GetFields();
            foreach (FieldInfo info in infos)
            {
                Type fieldType = info.FieldType;
                if (fieldType == typeof(bool))
                {
                    bool value = (bool)info.GetValue(st);
                    Write(value);
                }
                else if (fieldType == typeof(byte))
                {
                    byte value = (byte)info.GetValue(st);
                    Write(value);
                }
                else if (fieldType == typeof(char))
                {
                    char value = (char)info.GetValue(st);
                    Write(value);
                }
                else if (fieldType == typeof(short))
                {
                    short value = (short)info.GetValue(st);
                    Write(value);
                }
                else if (fieldType == typeof(decimal))
                {
                    decimal value = (decimal)info.GetValue(st);
                    Write(value);
                }
                else if (fieldType == typeof(double))
                {
                    double value = (double)info.GetValue(st);
                    Write(value);
                }
                else if (fieldType == typeof(int))
                {
                    int value = (int)info.GetValue(st);
                    Write(value);
                }
                else if (fieldType == typeof(long))
                {
                    long value = (long)info.GetValue(st);
                    Write(value);
                }
                else if (fieldType == typeof(sbyte))
                {
                    sbyte value = (sbyte)info.GetValue(st);
                    Write(value);
                }
                else if (fieldType == typeof(float))
                {
                    float value = (float)info.GetValue(st);
                    Write(value);
                }
                else if (fieldType == typeof(string))
                {
                    // A null string is written as an empty one.
                    string value = (string)info.GetValue(st) ?? string.Empty;
                    // With a MarshalAs SizeConst, the string is padded with NUL characters up to
                    // that length; longer strings are written in full. Write(string) then adds a
                    // length prefix, so SizeConst 8 and "abc" give a prefix of 8 and eight
                    // characters under a one-byte-per-character encoding.
                    MarshalAsAttribute marshal = Attribute.GetCustomAttribute(info, typeof(MarshalAsAttribute)) as MarshalAsAttribute;
                    if (marshal != null)
                    {
                        while (value.Length < marshal.SizeConst)
                        {
                            value += "\0";
                        }
                    }
                    Write(value);
                }
                else if (fieldType == typeof(ushort))
                {
                    ushort value = (ushort)info.GetValue(st);
                    Write(value);
                }
                else if (fieldType == typeof(uint))
                {
                    uint value = (uint)info.GetValue(st);
                    Write(value);
                }
                else if (fieldType == typeof(ulong))
                {
                    ulong value = (ulong)info.GetValue(st);
                    Write(value);
                }
                else if (fieldType.IsEnum)
                {
                    // Unboxing to int works only for enums whose underlying type is int; each is
                    // written as 4 bytes.
                    int value = (int)info.GetValue(st);
                    Write(value);
                }
                else
                {
                    // Nested structs are written field by field here.
                    WriteStructure(info.GetValue(st), false);
                }
            }
        }

        private void WriteWithAlignment(object st)
        {
            // Marshal.SizeOf follows the struct's layout attributes, so the buffer includes any
            // padding the native layout adds.
            byte[] data = new byte[Marshal.SizeOf(st)];
            // Pinning keeps the array from moving while StructureToPtr copies into its address.
            // The handle is freed before Write, which then uses the array as an ordinary managed
            // buffer.
            GCHandle handle = GCHandle.Alloc(data, GCHandleType.Pinned);
            Marshal.StructureToPtr(st, handle.AddrOfPinnedObject(), false);
            handle.Free();
            Write(data);
        }
    }
}
