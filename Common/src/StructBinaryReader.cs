/*
 * Rebuilds value-type instances from a stream by reflection, as the counterpart of
 * StructBinaryWriter. ReadStructrue either reads the struct as one marshaled block through
 * ReadStructureWithAlignment and Utility.Bytes2Obj, or walks its public fields and reads each with
 * the matching BinaryReader primitive, recursing into nested structs. Each read advances the
 * stream by the bytes it consumed, so structs must be read in the same order they were written.
 */
using System;
using System.Text;
using System.IO;

namespace Common
{
    /// <summary>
    /// Reads back what StructBinaryWriter wrote. The struct must have the same field types and
    /// order, and the same alignment flag must be used.
    /// </summary>
    public class StructBinaryReader : BinaryReader
    {
        public StructBinaryReader(Stream input)
            : base(input)
        {
        }

        /// <summary>
        /// The encoding decodes char and string fields, so it must match the writer's encoding or
        /// those fields, and everything after them, are read wrongly.
        /// </summary>
        public StructBinaryReader(Stream input, Encoding encoding)
            : base(input, encoding)
        {
        }

        //read structure非alignment方式
        public object ReadStructrue(Type structType, bool alignment)
        {
            // Reference types throw here, while the writer skips them.
            if (!structType.IsValueType)
            {
                //非value type不需要动用反射（effective C#也说了，不必要用反射）
                throw new Exception("Can not set value to a non-valuetype object.");
            }
            // The value-type check comes first, so both forms reject reference types.
            if (alignment)
            {
                return ReadStructureWithAlignment(structType);
            }
            // Fields are filled on a boxed instance, so SetValue changes result itself.
            object result = Activator.CreateInstance(structType);
            // GetFields is called with no flags here and in the writer, so the reader depends on
            // both sides getting the same field list in the same order for the type.
            System.Reflection.FieldInfo[] infos = structType.GetFields();
            foreach (System.Reflection.FieldInfo info in infos)
            {
                Type fieldType = info.FieldType;

                // Type tests are exact matches, so each field consumes exactly what the writer's
                // matching Write produced, such as 1 byte for bool and 16 for decimal.
                if (fieldType == typeof(bool))
                {
                    bool value = base.ReadBoolean();
                    info.SetValue(result, value);
                }
                else if (fieldType == typeof(byte))
                {
                    byte value = base.ReadByte();
                    info.SetValue(result, value);
                }
                else if (fieldType == typeof(char))
                {
                    // ReadChar decodes one character, so its byte count depends on the encoding:
                    // in UTF-8, 'A' takes 1 byte and 'é' takes 2.
                    char value = base.ReadChar();
                    info.SetValue(result, value);
                }
                else if (fieldType == typeof(short))
                {
                    short value = base.ReadInt16();
                    info.SetValue(result, value);
                }
                else if (fieldType == typeof(decimal))
                {
                    decimal value = base.ReadDecimal();
                    info.SetValue(result, value);
                }
                else if (fieldType == typeof(double))
                {
                    double value = base.ReadDouble();
                    info.SetValue(result, value);
                }
                else if (fieldType == typeof(int))
                {
                    int value = base.ReadInt32();
                    info.SetValue(result, value);
                }
                else if (fieldType == typeof(long))
                {
                    long value = base.ReadInt64();
                    info.SetValue(result, value);
                }
                else if (fieldType == typeof(sbyte))
                {
                    sbyte value = base.ReadSByte();
                    info.SetValue(result, value);
                }
                else if (fieldType == typeof(float))
                {
                    float value = base.ReadSingle();
                    info.SetValue(result, value);
                }
                else if (fieldType == typeof(string))
                {
                    // Padding written by the writer comes back as trailing '\0' characters in the
                    // value.
                    string value = base.ReadString();
                    info.SetValue(result, value);
                }
                else if (fieldType == typeof(ushort))
                {
                    ushort value = base.ReadUInt16();
                    info.SetValue(result, value);
                }
                else if (fieldType == typeof(uint))
                {
                    uint value = base.ReadUInt32();
                    info.SetValue(result, value);
                }
                else if (fieldType == typeof(ulong))
                {
                    ulong value = base.ReadUInt64();
                    info.SetValue(result, value);
                }
                else if (fieldType.IsEnum)
                {
                    // An int with no enum name, such as an unnamed combination of flags, leaves
                    // the field at its default.
                    int value = base.ReadInt32();
                    // The 4-byte read matches the writer's int cast of the enum.
                    string name = Enum.GetName(fieldType, value);
                    if (name != null)
                    {
                        // Parsing the name turns the int back into a value of the enum type, which
                        // SetValue needs for an enum field.
                        info.SetValue(result, Enum.Parse(fieldType, name));
                    }
                }
                else
                {
                    // Nested types are read field by field with alignment false, matching the
                    // writer's recursion, and the boxed result is stored in the outer field.
                    info.SetValue(result, ReadStructrue(fieldType, false));
                }
            }
            // The caller gets a boxed struct and must cast it to structType.
            return result;
        }

        /// <summary>
        /// Reads exactly Marshal.SizeOf(structType) bytes, the size the aligned writer produced.
        /// </summary>
        private object ReadStructureWithAlignment(Type structType)
        {
            // At end of stream ReadBytes returns a shorter array, and that array is passed to
            // Bytes2Obj as it is.
            byte[] data = ReadBytes(System.Runtime.InteropServices.Marshal.SizeOf(structType));
            return Utility.Bytes2Obj(data, structType);
        }
    }
}
