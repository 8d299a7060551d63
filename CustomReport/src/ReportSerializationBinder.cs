/*
 * Checked for every type named in a report file during deserialization. A type from the report
 * assembly is always accepted. From the framework assemblies, only primitives, string and the
 * listed types are accepted. Anything else throws SerializationException, which stops reading the
 * file.
 */
using System;
using System.Collections;
using System.Data;
using System.Drawing;
using System.Reflection;
using System.Runtime.Serialization;

namespace CustomReport
{
	/// <summary>
	/// 讀取報表檔時只接受報表檔所寫入的型別，其他型別一律拒絕
	/// </summary>
	internal sealed class ReportSerializationBinder : SerializationBinder
	{
		//報表元素、基本型別與字串之外允許的型別(縮圖、附屬裝置、字型、顏色、表格)
		private static readonly Type[] _allowedTypes = new Type[]
		{
			typeof(ArrayList), typeof(Bitmap), typeof(Font), typeof(FontStyle), typeof(GraphicsUnit),
			typeof(Color), typeof(DataTable), typeof(Version)
		};

		private static readonly Assembly[] _assemblies = new Assembly[]
		{
			typeof(Report).Assembly, typeof(object).Assembly, typeof(Bitmap).Assembly, typeof(DataTable).Assembly
		};

		public override Type BindToType(string assemblyName, string typeName)
		{
			// Only the simple name is compared, so any version, culture or key in the stored
			// assembly name matches the loaded assembly.
			string assembly = new AssemblyName(assemblyName).Name;
			foreach (Assembly known in _assemblies)
			{
				if (known.GetName().Name == assembly)
				{
					Type type = known.GetType(typeName);
					if (type != null && (known == typeof(Report).Assembly || type.IsPrimitive || type == typeof(string)
						|| Array.IndexOf(_allowedTypes, type) >= 0))
					{
						return type;
					}
				}
			}
			throw new SerializationException("Type not allowed in a report file: " + typeName + ", " + assemblyName);
		}
	}
}
