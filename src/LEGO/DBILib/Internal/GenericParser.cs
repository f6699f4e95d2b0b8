using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;

using System.Numerics;

namespace LEGO.DBILib.Internal {
	/// <summary>
	/// Attribute readers shared by the loaders. A missing node or attribute gives a neutral default
	/// instead of an exception, but a present attribute with malformed text makes the Convert or
	/// float.Parse calls throw.
	/// </summary>
	internal class GenericParser
	{
		internal string ReadString(XmlNode node, string attributeName)
		{
			if (node == null || node.Attributes[attributeName] == null)
				return null;
			return node.Attributes[attributeName].Value;
		}

		/// <summary>
		/// Missing reference attributes give -1, the "no reference" value that LoadMap's getters
		/// turn into null. Use ReadInt instead when 0 is the wanted default.
		/// </summary>
		internal int ReadReference(XmlNode node, string attributeName)
		{
			if (node == null || node.Attributes[attributeName] == null)
				return -1;
			return Convert.ToInt32(node.Attributes[attributeName].Value);
		}

		internal int ReadInt(XmlNode node, string attributeName)
		{
			if (node == null || node.Attributes[attributeName] == null)
				return 0;
			return Convert.ToInt32(node.Attributes[attributeName].Value);
		}

		/// <summary>
		/// Splits a comma-separated list such as "3,7,12" into [3, 7, 12]. An empty attribute value
		/// gives one empty token, so Convert.ToInt32 throws on it.
		/// </summary>
		internal List<int> ReadIntList(XmlNode node, string attributeName)
		{
			if (node == null || node.Attributes[attributeName] == null)
				return new List<int>();
			var values = new List<int>();
			var references = node.Attributes[attributeName].Value.Split(new [] { ',' });
			foreach (var reference in references)
				values.Add(Convert.ToInt32(reference));
			return values;
		}

		internal Identifier ReadIdentifier(XmlNode node, string idAttributeName, string revisionAttributeName)
		{
			return new Identifier
				{
					Id = ReadInt(node, idAttributeName),
					Revision = ReadString(node, revisionAttributeName)
				};
		}

		/// <summary>
		/// A single 12-value matrix attribute takes precedence over a separate position and
		/// rotation pair. With a prefix of "explosion" the names become explosionTransformation,
		/// explosionPosition and explosionRotation.
		/// </summary>
		internal Transformation ReadTransformation(XmlNode node, string prefix = null)
		{
			if (node == null)
				return new Transformation(Vector3.Zero, Quaternion.Identity);

			var transformationName = "transformation";
			var positionName = "position";
			var rotationName = "rotation";
			if (!string.IsNullOrEmpty(prefix))
			{
				transformationName = prefix + "Transformation";
				positionName = prefix + "Position";
				rotationName = prefix + "Rotation";
			}

			if (node.Attributes[transformationName] != null)
				return new Transformation(ReadMatrix(node, transformationName));

			return new Transformation(
				ReadVector3(node, positionName),
				ReadQuaternion(node, rotationName)
			);
		}

		/// <summary>
		/// Accepts either the member name or its integer value, so "sticker" and the number of that
		/// member both resolve. Numbers that name no member throw rather than giving an undefined
		/// enum value.
		/// </summary>
		internal T ParseEnum<T>(string value)
		{
			if (Enum.IsDefined(typeof(T), value))
				return (T)Enum.Parse(typeof(T), value);

			int intValue;
			var isInt = int.TryParse(value, out intValue);
			if (isInt && Enum.IsDefined(typeof(T), intValue))
				return (T)Enum.ToObject(typeof(T), intValue);
			throw new FormatException(string.Format("String ({0}) is not an ecoded enum of type ({1})", value, typeof(T).FullName));
		}

		internal float ReadFloat(XmlNode node, string attributeName)
		{
			if (node == null || node.Attributes[attributeName] == null)
				return 0;

			// Parse with InvariantCulture as four generations of XST exporters have given us all this weird columma, point, or space for OS language separation between values.
			return float.Parse(node.Attributes[attributeName].Value, CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// Missing or empty attributes, or any component count other than three, give Vector3.Zero.
		/// A malformed number inside a correct-length list still throws.
		/// </summary>
		internal Vector3 ReadVector3(XmlNode node, string attributeName)
		{
			if (node == null || node.Attributes[attributeName] == null)
				return Vector3.Zero;
			var str = node.Attributes[attributeName].Value;
			if (string.IsNullOrEmpty(str))
				return Vector3.Zero;

			var parts = str.Split(new [] { ',' });
			if (parts.Length != 3)
				return Vector3.Zero;
			return new Vector3(
				// Parse with InvariantCulture as four generations of XST exporters have given us all this weird columma, point, or space for OS language separation between values.
				float.Parse(parts[0], CultureInfo.InvariantCulture),
				float.Parse(parts[1], CultureInfo.InvariantCulture),
				float.Parse(parts[2], CultureInfo.InvariantCulture)
			);
		}

		/// <summary>
		/// Components are taken in x, y, z, w order. Wrong counts fall back to identity rather than
		/// a zero quaternion.
		/// </summary>
		internal Quaternion ReadQuaternion(XmlNode node, string attributeName)
		{
			if (node == null || node.Attributes[attributeName] == null)
				return Quaternion.Identity;
			var str = node.Attributes[attributeName].Value;
			if (string.IsNullOrEmpty(str))
				return Quaternion.Identity;

			var parts = str.Split(new [] { ',' });
			if (parts.Length != 4)
				return Quaternion.Identity;

			return new Quaternion(
				// Parse with InvariantCulture as four generations of XST exporters have given us all this weird columma, point, or space for OS language separation between values.
				float.Parse(parts[0], CultureInfo.InvariantCulture),
				float.Parse(parts[1], CultureInfo.InvariantCulture),
				float.Parse(parts[2], CultureInfo.InvariantCulture),
				float.Parse(parts[3], CultureInfo.InvariantCulture)
			);
		}

		/// <summary>
		/// A missing attribute gives identity, but an empty value or a count other than 12 gives
		/// the all-zero default matrix. Callers cannot tell a bad value from a deliberately zero
		/// one.
		/// </summary>
		internal Matrix4x4 ReadMatrix(XmlNode node, string attributeName)
		{
			if (node == null || node.Attributes[attributeName] == null)
				return Matrix4x4.Identity;
			var str = node.Attributes[attributeName].Value;
			if (string.IsNullOrEmpty(str))
				return default(Matrix4x4);

			// The 12 values are four rows of three: three basis rows followed by the translation.
			// A fourth column of 0,0,0,1 is appended to make an affine 4x4 matrix.
			var values = str.Split(new[] { ',' });
			if (values.Length != 12)
				return default(Matrix4x4);
			return new Matrix4x4(
				// Parse with InvariantCulture as four generations of XST exporters have given us all this weird columma, point, or space for OS language separation between values.
				float.Parse(values[0], CultureInfo.InvariantCulture),
				float.Parse(values[1], CultureInfo.InvariantCulture),
				float.Parse(values[2], CultureInfo.InvariantCulture),
				0f,

				float.Parse(values[3], CultureInfo.InvariantCulture),
				float.Parse(values[4], CultureInfo.InvariantCulture),
				float.Parse(values[5], CultureInfo.InvariantCulture),
				0f,

				float.Parse(values[6], CultureInfo.InvariantCulture),
				float.Parse(values[7], CultureInfo.InvariantCulture),
				float.Parse(values[8], CultureInfo.InvariantCulture),
				0f,

				float.Parse(values[9], CultureInfo.InvariantCulture),
				float.Parse(values[10], CultureInfo.InvariantCulture),
				float.Parse(values[11], CultureInfo.InvariantCulture),
				1.0f);
		}

		/// <summary>
		/// Six values make up an origin followed by sizes, so "0,0,0,2,4,8" is a box at the origin
		/// sized 2 by 4 by 8. An empty value splits into one part and falls back to the zero box.
		/// </summary>
		internal Box ReadBox(XmlNode node, string attributeName)
		{
			if (node == null || node.Attributes[attributeName] == null)
				return new Box(Vector3.Zero, Vector3.Zero);
			var str = node.Attributes[attributeName].Value;
			var parts = str.Split(new [] { ',' });
			if (parts.Length != 6)
				return new Box(Vector3.Zero, Vector3.Zero);
			var origo = new Vector3(
				// Parse with InvariantCulture as four generations of XST exporters have given us all this weird columma, point, or space for OS language separation between values.
				float.Parse(parts[0], CultureInfo.InvariantCulture),
				float.Parse(parts[1], CultureInfo.InvariantCulture),
				float.Parse(parts[2], CultureInfo.InvariantCulture)
			);
			var sizes = new Vector3(
				// Parse with InvariantCulture as four generations of XST exporters have given us all this weird columma, point, or space for OS language separation between values.
				float.Parse(parts[3], CultureInfo.InvariantCulture),
				float.Parse(parts[4], CultureInfo.InvariantCulture),
				float.Parse(parts[5], CultureInfo.InvariantCulture)
			);
			return new Box(origo, sizes);
		}

		/// <summary>
		/// Each entry is "colorId:shader", for example "21:1". Entries without exactly one colon
		/// are skipped silently, while an unknown shader makes ParseEnum throw.
		/// </summary>
		internal List<SurfaceDescription> ReadSurfaceDescriptions(XmlNode node, string attributeName)
		{
			if (node == null || node.Attributes[attributeName] == null)
				return new List<SurfaceDescription>();
			var values = new List<SurfaceDescription>();
			var materials = node.Attributes[attributeName].Value.Split(new [] { ',' });
			foreach (var material in materials)
			{
				var parts = material.Split(new [] { ':' });
				if (parts.Length == 2)
				{
					var surface = new SurfaceDescription
						{
							// Parse with InvariantCulture as four generations of XST exporters have given us all this weird columma, point, or space for OS language separation between values.
							ColorId = int.Parse(parts[0], CultureInfo.InvariantCulture),
							ShaderId = ParseEnum<SurfaceDescription.Shader>(parts[1])
						};
					values.Add(surface);
				}
			}
			return values;
		}

		/// <summary>
		/// Each entry is "imageId:surfaceName". The image id is kept as text because stickers later
		/// split it on '_'.
		/// </summary>
		internal List<DecorationDescription> ReadDecorationDescriptions(XmlNode node, string attributeName)
		{
			if (node == null || node.Attributes[attributeName] == null)
				return new List<DecorationDescription>();
			var values = new List<DecorationDescription>();
			var decorations = node.Attributes[attributeName].Value.Split(new [] { ',' });
			foreach (var decoration in decorations)
			{
				var parts = decoration.Split(new [] { ':' });
				if (parts.Length == 2)
				{
					var description = new DecorationDescription
						{
							ImageId = parts[0],
							SurfaceName = parts[1]
						};
					values.Add(description);
				}
			}
			return values;
		}

		/// <summary>
		/// Matching ignores case, so "YES" and "True" both count as true. Any unrecognised text
		/// reads as false rather than raising an error.
		/// </summary>
		internal bool ReadBoolean(XmlNode node, string attributeName)
		{
			if (node == null || node.Attributes[attributeName] == null)
				return false;
			var str = node.Attributes[attributeName].Value;
			if (string.IsNullOrEmpty(str))
				return false;

			if (string.Compare(str, "0", true) == 0)
				return false;

			if (string.Compare(str, "1", true) == 0)
				return true;

			if (string.Compare(str, "no", true) == 0)
				return false;

			if (string.Compare(str, "yes", true) == 0)
				return true;

			if (string.Compare(str, "false", true) == 0)
				return false;

			if (string.Compare(str, "true", true) == 0)
				return true;

			return false;
		}

		internal BIOrientation ReadBIOrientation(XmlNode node, bool isStep)
		{
			// Note: isStep is used only to determine whether the orientation is initialized if it doesn't
			// exist in LXFML. SubBuilds always inherit the orientation from the parent Step if neccessary.
			// For Steps, this is not done and in this case the identity orientation is returned instead,
			// as GroupsFrame Steps without explicit orientations are expected to static object, not inherit their
			// orientation from the base.
			if (isStep &&
			    node.Attributes["pivot"] == null &&
			    node.Attributes["rotation"] == null &&
			    node.Attributes["position"] == null)
			    return null;

		  // ReadVector3 already returns zero when the pivot attribute is absent, so this check
		  // changes no result.
		  var origo = node.Attributes["pivot"] == null ? Vector3.Zero : ReadVector3(node, "pivot");

			return new BIOrientation
				{
					Pivot = origo,
					Rotation = (float)(Math.PI/180.0) * ReadVector3(node, "rotation"),
					Translation = ReadVector3(node, "position") 
				};
		}

		internal BICamera.Type ReadBICameraType(XmlNode node, string attributeName)
		{
			if (node == null || node.Attributes[attributeName] == null)
				return BICamera.Type.inherited;
			return ParseEnum<BICamera.Type>(node.Attributes[attributeName].Value);
		}

		internal Part.Type ReadPartType(XmlNode node, string attributeName)
		{
			if (node == null || node.Attributes[attributeName] == null)
				return Part.Type.rigid;
			return ParseEnum<Part.Type>(node.Attributes[attributeName].Value);
		}
	}
}
