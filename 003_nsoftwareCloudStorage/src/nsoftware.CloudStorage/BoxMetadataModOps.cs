namespace nsoftware.CloudStorage {
	/// <summary>
	/// opNone is 0, so an unset value means no operation. The six real operations run 1 to 6 with
	/// no gaps.
	/// </summary>
	public enum BoxMetadataModOps : int {
		/// <summary>
		/// No operation is specified.
		/// </summary>
		opNone = 0, // 0x00000000
		/// <summary>
		/// This adds a new value to an array or adds a new property to an object.
		/// </summary>
		opAdd = 1, // 0x00000001
		/// <summary>
		/// This replaces an array value or an object property.
		/// </summary>
		opReplace = 2, // 0x00000002
		/// <summary>
		/// This copies one object value to another only if the target value does not already exist.
		/// </summary>
		opCopyFrom = 3, // 0x00000003
		/// <summary>
		/// This moves a value from one position to another in an array.
		/// </summary>
		opMoveFrom = 4, // 0x00000004
		/// <summary>
		/// This removes a value from an array or remove a property from an object.
		/// </summary>
		opRemove = 5, // 0x00000005
		/// <summary>
		/// This tests whether a value is of a certain type.
		/// </summary>
		opTest = 6, // 0x00000006
	}
}
