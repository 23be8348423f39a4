/*
 * Packs an object's fields into a byte array and reads them back, using reflection to visit the
 * fields returned by GetFieldsExt. Three passes walk the same chain of type branches.
 * GetByteArrayLength sizes the buffer, Serialize writes into it and Deserialize fills an existing
 * instance from it. All three must visit the same fields in the same order, because the format has
 * no field names or type tags. Lists and strings get a 2-byte length prefix, and class-typed
 * fields and list items are written inline by recursion.
 */
using System;
using System.Linq;
using System.Text;
using System.Reflection;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;

public class ByteArraySerializer {
	/// <summary>
	/// Shared encoder. Sizing, writing and reading all use it, so their string byte counts agree.
	/// </summary>
	static UTF8Encoding encoding = new UTF8Encoding();
	
	/// <summary>
	/// Returns the index just past the last byte written, so calls can be chained. resultArr must
	/// already have room from destIdx, usually sized with GetByteArrayLength; Array.Copy throws if
	/// it runs out.
	/// </summary>
	public static int Serialize(object toBeSerialized, byte[] resultArr, int destIdx) {
		IEnumerable<FieldInfo> fields = GetFields(toBeSerialized);
		//loop over the fields and serialize each of them to the byte array
		foreach(FieldInfo fInfo in fields) {
			if(fInfo.FieldType == typeof(short)) {
				destIdx = SerializeShort((short)fInfo.GetValue(toBeSerialized), resultArr, destIdx);
			}
			//take care of bytes, which can be cast straight into shorts
			else if(fInfo.FieldType == typeof(byte)) {
				destIdx = SerializeByte((byte)fInfo.GetValue(toBeSerialized), resultArr, destIdx);
			}
			//floats
			else if(fInfo.FieldType == typeof(float)) {
				destIdx = SerializeFloat((float)fInfo.GetValue(toBeSerialized), resultArr, destIdx);
			}
			//booleans
			else if(fInfo.FieldType == typeof(bool)) {
				// BitConverter.GetBytes(bool) gives a single byte: 1 for true, 0 for false.
				bool val = (bool)fInfo.GetValue(toBeSerialized);
				int len = 1;
				Array.Copy(BitConverter.GetBytes(val), 0, resultArr, destIdx, len);
				destIdx += len;
			}
			//strings
			else if(fInfo.FieldType == typeof(string)) {
				string str = (string)fInfo.GetValue(toBeSerialized);
				// A string is a 2-byte length prefix followed by its UTF-8 bytes, so "abc" takes 5
				// bytes.
				byte[] str_arr = encoding.GetBytes(str);
				if(str_arr.Length > short.MaxValue) {
					Debug.LogError("too long string");
				}
				destIdx = SerializeShort((short)str_arr.Length, resultArr, destIdx);
				Array.Copy(str_arr, 0, resultArr, destIdx, str_arr.Length);
				destIdx += str_arr.Length;
			}
			//enums are serialized as bytes
			else if(fInfo.FieldType.IsEnumExt()) {
				// The boxed enum is unboxed as int and written as one byte; Deserialize rebuilds
				// it with Enum.ToObject.
				destIdx = SerializeByte((byte)(int)fInfo.GetValue(toBeSerialized), resultArr, destIdx);
			}
			//generic lists
			else if(fInfo.FieldType.IsGenericTypeExt() && fInfo.FieldType.GetGenericTypeDefinition() == typeof(List<>)) {
				// A null list throws before any byte of it is written.
				IList list = (IList)fInfo.GetValue(toBeSerialized);
				if(list == null) {
					throw new ArgumentNullException("List fields can't be null when serializing. Instead use empty lists");
				}
				destIdx = SerializeList(fInfo, list, resultArr, destIdx);
			}
			//vectors
			else if(fInfo.FieldType == typeof(Vector3)) {
				// Vector and quaternion components are written as consecutive 4-byte floats in x,
				// y, z, w order, the order Deserialize reads them.
				Vector3 val = (Vector3)fInfo.GetValue(toBeSerialized);
				destIdx = SerializeFloat(val.x, resultArr, destIdx);
				destIdx = SerializeFloat(val.y, resultArr, destIdx);
				destIdx = SerializeFloat(val.z, resultArr, destIdx);
			}
			else if(fInfo.FieldType == typeof(Vector2)) {
				Vector2 val = (Vector2)fInfo.GetValue(toBeSerialized);
				destIdx = SerializeFloat(val.x, resultArr, destIdx);
				destIdx = SerializeFloat(val.y, resultArr, destIdx);
			}
			else if(fInfo.FieldType == typeof(Quaternion)) {
				Quaternion val = (Quaternion)fInfo.GetValue(toBeSerialized);
				destIdx = SerializeFloat(val.x, resultArr, destIdx);
				destIdx = SerializeFloat(val.y, resultArr, destIdx);
				destIdx = SerializeFloat(val.z, resultArr, destIdx);
				destIdx = SerializeFloat(val.w, resultArr, destIdx);
			}
			//serializable structs
			else if(fInfo.FieldType.IsClassExt()) {
				// The nested object's fields are written inline with no prefix; a null nested
				// object fails in GetFields.
				destIdx = Serialize(fInfo.GetValue(toBeSerialized), resultArr, destIdx);
			}
			else
				throw new ArgumentException("No handler for type "+fInfo.FieldType);
		}
		return destIdx;
	}
	
	/// <summary>
	/// Each helper copies the first len bytes of BitConverter's output, in the machine's byte
	/// order, and returns the advanced index.
	/// </summary>
	static int SerializeFloat(float f, byte[] resultArr, int destIdx) {
		int len = 4;
		Array.Copy(BitConverter.GetBytes(f), 0, resultArr, destIdx, len);
		return destIdx + len;
	}
	
	static int SerializeByte(byte b, byte[] resultArr, int destIdx) {
		int len = 1;
		// The byte is widened to a short and only the first of its two bytes is copied; on
		// little-endian machines that byte is the value.
		Array.Copy(BitConverter.GetBytes((short)b), 0, resultArr, destIdx, len);
		return destIdx + len;
	}
	
	static int SerializeShort(short s, byte[] resultArr, int destIdx) {
		int len = 2;
		Array.Copy(BitConverter.GetBytes(s), 0, resultArr, destIdx, len);
		return destIdx + len;
	}
	
	/// <summary>
	/// Writes a 2-byte item count and then the items. Float lists write raw 4-byte floats; any
	/// other element is written with Serialize. Example: a List&lt;float&gt; of 3 items takes 2 +
	/// 3*4 = 14 bytes.
	/// </summary>
	static int SerializeList(FieldInfo listField, IList list, byte[] resultArr, int destIdx) {
		int itemCount = list.Count;
		if(itemCount > short.MaxValue)
			throw new ArgumentException("Lists can't have more than "+short.MaxValue+" items");
		int len = 2;
		Array.Copy(BitConverter.GetBytes((short)itemCount), 0, resultArr, destIdx, len);
		destIdx += len;
		
		// The element type chooses the encoding, and DeserializeList makes the same choice.
		Type listType = listField.FieldType.GetFirstGenericArgument();
		if(listType == typeof(float)) {
			List<float> floatList = (List<float>)list;
			for(int i = 0; i < itemCount; i++) {
				destIdx = SerializeFloat(floatList[i], resultArr, destIdx);
			}
		}
		else {
			for(int i = 0; i < itemCount; i++) {
				destIdx = Serialize(list[i], resultArr, destIdx);
			}
		}
		
		return destIdx;
	}
	
	//gets serializable fields from one instance (using an instance instead of type for ease of use)
	static IEnumerable<FieldInfo> GetFields(object toBeSerialized) {
		// GetType throws on null, so nested objects and list items must be non-null.
		Type type = toBeSerialized.GetType();
		var fields = type.GetFieldsExt();
		// A type with no fields throws, even when it appears only as a nested field or list item.
		if(fields.Count() == 0)
			throw new ArgumentException("Class "+type.Name+" doesn't seem to have any fields");
		return fields;
	}
	
	/// <summary>
	/// Counts the bytes Serialize would write, walking the same branches. Fixed-size types add
	/// constants; strings and lists depend on current values. Example: a short, the string "abc"
	/// and a List&lt;float&gt; of 2 give 2 + (2+3) + (2+8) = 17.
	/// </summary>
	public static int GetByteArrayLength(object toBeSerialized) {
		IEnumerable<FieldInfo> fields = GetFields(toBeSerialized);
		int result = 0;
		foreach(FieldInfo fInfo in fields) {
			//shorts
			if(fInfo.FieldType == typeof(short)) {
				result += 2;
			}
			//bytes
			else if(fInfo.FieldType == typeof(byte)) {
				result += 1;
			}
			//floats
			else if(fInfo.FieldType == typeof(float)) {
				result += 4;
			}
			//booleans
			else if(fInfo.FieldType == typeof(bool)) {
				result += 1;
			}
			//strings
			else if(fInfo.FieldType == typeof(string)) {
				string str = (string)fInfo.GetValue(toBeSerialized);
				byte[] str_arr = encoding.GetBytes(str);
				if(str_arr.Length > short.MaxValue) {
					Debug.LogError("too long string");
				}
				result += 2;
				result += str_arr.Length;
			}
			//enums serialized as bytes
			else if(fInfo.FieldType.IsEnumExt()) {
				result += 1;
			}
			//generic lists
			else if(fInfo.FieldType.IsGenericTypeExt() && fInfo.FieldType.GetGenericTypeDefinition() == typeof(List<>)) {
				IList list = (IList)fInfo.GetValue(toBeSerialized);
				if(list == null) {
					throw new ArgumentNullException("List fields can't be null when serializing. Instead use empty lists");
				}
				result += GetByteArrayLengthList(list);
			}
			//vectors
			else if(fInfo.FieldType == typeof(Vector2)) {
				result += 4*2;
			}
			else if(fInfo.FieldType == typeof(Vector3)) {
				result += 4*3;
			}
			else if(fInfo.FieldType == typeof(Quaternion)) {
				result += 4*4;
			}
			//serializable structs
			else if(fInfo.FieldType.IsClassExt()) {
				// Nested objects are sized recursively from their current value.
				result += GetByteArrayLength(fInfo.GetValue(toBeSerialized));
			}
			else
				throw new ArgumentException("No handler for type "+fInfo.FieldType);
		}
		return result;
	}
	
	/// <summary>
	/// Example: a list of two objects of 6 bytes each gives 2 + 6 + 6 = 14.
	/// </summary>
	static int GetByteArrayLengthList(IList list) {
		int itemCount = list.Count;
		if(itemCount > short.MaxValue)
			throw new ArgumentException("Lists can't have more than "+short.MaxValue+" items");
		// The count prefix is 2 bytes. Float items take 4 bytes each, as SerializeList writes them;
		// other items are sized with the object sizer.
		int result = 2; //first is the amount of items
		
		//then each item
		for(int i = 0; i < itemCount; i++) {
			result += list[i] is float ? 4 : GetByteArrayLength(list[i]);
		}
		return result;
	}

	/// <summary>
	/// Reads fields in GetFields order into the given instance and returns the index after the last
	/// byte read. result must already be constructed and of the type that was written, since fields
	/// are set in place.
	/// </summary>
	public static int Deserialize(object result, byte[] arr, int idx) {
		IEnumerable<FieldInfo> fields = GetFields(result);
		//loop over the fields and deserialize each of them from the byte array
		foreach(FieldInfo fInfo in fields) {
			//shorts
			if(fInfo.FieldType == typeof(short)) {
				// Reads use the machine's byte order, the same as the writes.
				short val = BitConverter.ToInt16(arr, idx);
				fInfo.SetValue(result, val);
				idx += 2;
			}
			//bytes
			else if(fInfo.FieldType == typeof(byte)) {
				// One raw byte, the single byte SerializeByte wrote.
				fInfo.SetValue(result, arr[idx++]);
			}
			//enums serialized as bytes
			else if(fInfo.FieldType.IsEnumExt()) {
				byte b_val = arr[idx++];
				var e_val = System.Enum.ToObject(fInfo.FieldType, b_val);
				fInfo.SetValue(result, e_val);
			}
			else if(fInfo.FieldType == typeof(float)) {
				float val = BitConverter.ToSingle(arr, idx);
				fInfo.SetValue(result, val);
				idx += 4;
			}
			//booleans
			else if(fInfo.FieldType == typeof(bool)) {
				// Any nonzero byte reads as true.
				bool val = BitConverter.ToBoolean(arr, idx);
				fInfo.SetValue(result, val);
				idx++;
			}
			//strings
			else if(fInfo.FieldType == typeof(string)) {
				short strLen = BitConverter.ToInt16(arr, idx);
				idx += 2;
				// The prefix is checked before decoding, so a bad length throws here instead of
				// reading past the end.
				if(strLen < 0 || strLen > arr.Length - idx)
					throw new ArgumentOutOfRangeException("strLen", "String length "+strLen+" exceeds the remaining data");
				string str = encoding.GetString(arr, idx, strLen);
				idx += strLen;
				fInfo.SetValue(result, str);
			}
			//generic lists
			else if(fInfo.FieldType.IsGenericTypeExt() && fInfo.FieldType.GetGenericTypeDefinition() == typeof(List<>)) {
				idx = DeserializeList(result, fInfo, arr, idx);
			}
			//vectors
			else if(fInfo.FieldType == typeof(Vector2)) {
				Vector2 val;
				val.x = BitConverter.ToSingle(arr, idx); idx += 4;
				val.y = BitConverter.ToSingle(arr, idx); idx += 4;
				fInfo.SetValue(result, val);
			}
			else if(fInfo.FieldType == typeof(Vector3)) {
				Vector3 val;
				val.x = BitConverter.ToSingle(arr, idx); idx += 4;
				val.y = BitConverter.ToSingle(arr, idx); idx += 4;
				val.z = BitConverter.ToSingle(arr, idx); idx += 4;
				fInfo.SetValue(result, val);
			}
			else if(fInfo.FieldType == typeof(Quaternion)) {
				Quaternion val;
				val.x = BitConverter.ToSingle(arr, idx); idx += 4;
				val.y = BitConverter.ToSingle(arr, idx); idx += 4;
				val.z = BitConverter.ToSingle(arr, idx); idx += 4;
				val.w = BitConverter.ToSingle(arr, idx); idx += 4;
				fInfo.SetValue(result, val);
			}
			//serializable structs
			else if(fInfo.FieldType.IsClassExt()) {
				// The nested object is filled in place, so the field must already hold an
				// instance. The returned index becomes the new read position.
				idx = Deserialize(fInfo.GetValue(result), arr, idx);
			}
			else
				throw new ArgumentException("No handler for type "+fInfo.FieldType);
		}
		return idx;
	}
	
	/// <summary>
	/// Reads the count prefix and fills the list already stored in the field. Float lists are
	/// cleared and rebuilt. Other lists keep their items, gain default instances until there are
	/// itemCount of them, and any items past itemCount are left untouched.
	/// </summary>
	static int DeserializeList(object result, FieldInfo listField, byte[] arr, int idx) {
		IList list = (IList)listField.GetValue(result);
		short itemCount = BitConverter.ToInt16(arr, idx); //first is the amount of items
		idx += 2;
		//every item takes at least one byte, so the count can't exceed the remaining data
		if(itemCount < 0 || itemCount > arr.Length - idx)
			throw new ArgumentOutOfRangeException("itemCount", "List item count "+itemCount+" exceeds the remaining data");
		Type listType = listField.FieldType.GetFirstGenericArgument();
		if(listType == typeof(float)) {
			list.Clear();
			for(int i = 0; i < itemCount; i++) {
				list.Add(BitConverter.ToSingle(arr, idx));
				idx += 4;
			}
		}
		else {
			//create default instances if the list is empty (AKA the object came from the client)
			while(list.Count < itemCount) {
				// Activator.CreateInstance needs a parameterless constructor on the element type.
				list.Add(Activator.CreateInstance(listType));
			}
			
			//then each item
			for(int i = 0; i < itemCount; i++) {
				// Each existing item is deserialized in place and advances the read position.
				idx = Deserialize(list[i], arr, idx);
			}
		}
	
		return idx;
	}

}
