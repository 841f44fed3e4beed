using System;
using System.Data;
using System.Reflection;
using System.ComponentModel;
using System.ComponentModel.Design.Serialization;

using SourceCode.Data.SmartObjectsClient;

namespace SourceCode.Data.Design.Parameters
{
    /// <summary>
    /// Lets designer code serializers write an SOParameter as a constructor call. ConvertTo picks
    /// the smallest SOParameter constructor for the values that are set.
    /// </summary>
    class SOParameterConverter : TypeConverter
    {
        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
        {
            if (destinationType == typeof(InstanceDescriptor))
                return true;

            return base.CanConvertTo(context, destinationType);
        }

        public override object ConvertTo(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value, Type destinationType)
        {
            Type[] argTypes = null;
            object[] args = null;

            var param = value as SOParameter;

            if (destinationType == typeof(InstanceDescriptor) && param != null)
            {
                // Bit flags: 1 = non-empty name, 2 = DbType other than -1, 4 = non-null value, 8 =
                // non-zero size. For example, name "@Id", Int32, value 5 and size 0 gives 0x7.
                int state = 0;
                if (param.ParameterName != null && param.ParameterName.Length > 0)
                    state |= 0x1;
                if (param.DbType != (DbType)(-1))
                    state |= 0x2;
                if (!param.IsNull)
                    state |= 0x4;
                if (param.Size != 0)
                    state |= 0x8;

                // What the chosen constructor leaves out (a DbType beside a value, a value beside a
                // size, a direction or a source column) is written as property sets after it.
                bool complete = param.Direction == ParameterDirection.Input && string.IsNullOrEmpty(param.SourceColumn)
                    && (param.IsNull || (state & 0xa) == 0);

                switch (state)
                {
                    case 0x0: //0000
                    case 0x1: //0001
                    case 0x2: //0010
                    case 0x3: //0011
                        argTypes = new Type[] { typeof(string), typeof(DbType) };
                        args = new object[] { param.ParameterName, param.DbType };
                        break;

                    case 0x4: //0100
                    case 0x5: //0101
                    case 0x6: //0110
                    case 0x7: //0111
                        // With a value and zero size, the value is written and DbType is not
                        // passed, so 0x7 emits (name, value) and sets DbType afterwards.
                        argTypes = new Type[] { typeof(string), typeof(object) };
                        args = new object[] { param.ParameterName, param.Value };
                        break;

                    case 0x8: //1000
                    case 0x9: //1001
                    case 0xa: //1010
                    case 0xb: //1011
                    case 0xc: //1100
                    case 0xd: //1101
                    case 0xe: //1110
                    case 0xf: //1111
                        // A non-zero size always selects this overload, whatever the other bits
                        // are, so a value is set afterwards.
                        argTypes = new Type[] { typeof(string), typeof(DbType), typeof(int) };
                        args = new object[] { param.ParameterName, param.DbType, param.Size };
                        break;

                    default:
                        argTypes = new Type[] { typeof(string), typeof(DbType), typeof(int), typeof(ParameterDirection), typeof(bool), typeof(byte), typeof(byte), typeof(string), typeof(DataRowVersion), typeof(object) };
                        args = new object[] { param.ParameterName, param.DbType, param.Size, param.Direction, param.IsNullable, (byte)255, (byte)255, param.SourceColumn, param.SourceVersion, param.Value };
                        break;
                }

                ConstructorInfo ctor = typeof(SOParameter).GetConstructor(argTypes);
                // If SOParameter has no public constructor with these argument types, conversion
                // falls through to the base converter.
                if (ctor != null)
                    return new InstanceDescriptor(ctor, args, complete);
            }

            return base.ConvertTo(context, culture, value, destinationType);
        }
    }
}
