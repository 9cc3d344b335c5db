using System;

namespace Pelsarix.Controller
{
	/// <summary>
	/// The Controller class provides device wide control and information services.
	/// This class wraps and provides C# defined wrappers to the functionality
	/// provided by the Pelsarix JalvinixAS (Standard) Controllers.
	/// </summary>
	public partial class Controller : IDisposable
	{
		/// <summary>
		/// gets the ItemPuc item from the device.  If successfull the device has been Upgraded
		/// to have Read Write Item access.
		/// </summary>
		/// <returns>ErrorResponse value.</returns>
		public ErrorResponse ReadItemPuc()
		{
			// All reads hold objLock for their whole request and reply, so calls from several
			// threads never interleave their item exchanges on the shared connection.
			lock (objLock)
			{
				// The single-item read helper is used here, not the group helper, and any failure
				// it reports collapses to CommunicationFault rather than being passed through.
				Item[] aryItem = NewItemList(1);
				aryItem[0].SetRead(Item.eItemTypes.powerupclear);
				if (ReadSingleItems(aryItem, 0, 1) != ErrorResponse.Success)
				{
					return ErrorResponse.CommunicationFault;
				}

				// A transport success is not enough: the device flags each item on its own, so a
				// refused powerupclear item yields ItemFault even though the exchange completed.
				if (aryItem[0].bSuccess != true)
				{
					return ErrorResponse.ItemFault;
				}
				return ErrorResponse.Success;
			}
		}


		/// <summary>
		/// reads the specified item.
		/// sample item usage as follows:
		/// controller.ReadItem(Item.eItemTypes.stackdepth, out i32Value);
		/// </summary>
		/// <param name="i32Value">integer value to return</param>
		/// <param name="eType">item type to read</param>
		/// <returns>ErrorResponse</returns>
		public ErrorResponse ReadItem(Item.eItemTypes eType, out Int32 i32Value)
		{
			lock (objLock)
			{
				// The out value is set first so every early return, including ArgumentFault,
				// leaves the caller with 0 rather than an unassigned value.
				i32Value = 0;
				// Only item types that carry a 32 bit integer are accepted; any other type,
				// including the string types, returns ArgumentFault before anything is sent.
				switch (eType)
				{
					case Item.eItemTypes.stackdepth:
					case Item.eItemTypes.volatilememory:
					case Item.eItemTypes.nonvolatilememory:
					case Item.eItemTypes.filememory:
					case Item.eItemTypes.uptimeseconds:
					case Item.eItemTypes.autorunstatus:
					case Item.eItemTypes.chartsrunningcount:
					case Item.eItemTypes.getmessagequeuecount:
						break;
					default:
						return ErrorResponse.ArgumentFault;
				}

				Item[] aryItem = NewItemList(1);
				aryItem[0].SetRead(eType);
				if (ReadSingleItems(aryItem, 0, 1) != ErrorResponse.Success)
				{
					return ErrorResponse.CommunicationFault;
				}

				if (aryItem[0].bSuccess == true)
				{
					aryItem[0].GetData(out i32Value);
					return ErrorResponse.Success;
				}
				return ErrorResponse.ItemFault;
			}
		}


		/// <summary>
		/// Reads a string value Item
		/// </summary>
		/// <param name="sValue">return value</param>
		/// <param name="eType">type of string item to read</param>
		/// <returns>ErrorResponse</returns>
		public ErrorResponse ReadItem(Item.eItemTypes eType, out string sValue)
		{
			lock (objLock)
			{
				// On any failure the caller gets an empty string, never null.
				sValue = "";
				// Only item types that carry text are accepted here; integer item types must go
				// through the Int32 overload or they return ArgumentFault.
				switch (eType)
				{
					case Item.eItemTypes.firmwareversion:
					case Item.eItemTypes.partnumber:
					case Item.eItemTypes.strategyname:
					case Item.eItemTypes.strategytimestamp:
					case Item.eItemTypes.strategydatestamp:
					case Item.eItemTypes.timedate:
						break;
					default:
						return ErrorResponse.ArgumentFault;
				}

				Item[] aryItem = NewItemList(1);
				aryItem[0].SetRead(eType);
				if (ReadSingleItems(aryItem, 0, 1) != ErrorResponse.Success)
				{
					return ErrorResponse.CommunicationFault;
				}

				if (aryItem[0].bSuccess == true)
				{
					aryItem[0].GetData(out sValue);
					return ErrorResponse.Success;
				}
				return ErrorResponse.ItemFault;
			}
		}


		/* read jalvinix variables ************************************************/


		/// <summary>
		/// reads from a name or an alias of a 32 bit integer strategy variable.
		/// </summary>
		/// <param name="sTag">name or alias to read</param>
		/// <param name="bTagIsPointer">true to indicate pointer access of the Tag</param>
		/// <param name="i32Variable">out value of the read</param>
		/// <returns>element of ErrorResponse</returns>
		public ErrorResponse Read32BitIntegerVariable(string sTag, bool bTagIsPointer,
														out Int32 i32Variable)
		{
			lock (objLock)
			{
				i32Variable = 0;
				Item[] aryItem = NewItemList(1);
				// The pointer flag only selects which item type is requested; the same sTag text
				// is sent either way and is read as a pointer name when the flag is true.
				aryItem[0].SetRead(sTag, bTagIsPointer ? Item.eItemTypes.pinteger32 : Item.eItemTypes.integer32);
				// Unlike the device item reads, the error from ReadGroupItems is returned as is,
				// so callers can tell its individual fault codes apart instead of seeing only
				// CommunicationFault.
				ErrorResponse eResponse = ReadGroupItems(aryItem, 0, aryItem.Length);
				if (eResponse != ErrorResponse.Success)
				{
					return eResponse;
				}

				// bSuccess reports the outcome for this one tag, so a name the strategy does not
				// define gives ItemFault even though the group request itself succeeded.
				if (aryItem[0].bSuccess == true)
				{
					aryItem[0].GetData(out i32Variable);
					return ErrorResponse.Success;
				}
				return ErrorResponse.ItemFault;
			}
		}


		/// <summary>
		/// reads from a name or an alias of a 64 bit integer strategy variable.
		/// </summary>
		/// <param name="sTag">name or alias to read</param>
		/// <param name="bTagIsPointer">true to indicate pointer access of the Tag</param>
		/// <param name="i64Variable">out value of the read</param>
		/// <returns>element of ErrorResponse</returns>
		public ErrorResponse Read64BitIntegerVariable(string sTag, bool bTagIsPointer,
														out Int64 i64Variable)
		{
			lock (objLock)
			{
				i64Variable = 0;
				Item[] aryItem = NewItemList(1);
				aryItem[0].SetRead(sTag, bTagIsPointer ? Item.eItemTypes.pinteger64 : Item.eItemTypes.integer64);
				ErrorResponse eResponse = ReadGroupItems(aryItem, 0, aryItem.Length);
				if (eResponse != ErrorResponse.Success)
				{
					return eResponse;
				}

				if (aryItem[0].bSuccess == true)
				{
					aryItem[0].GetData(out i64Variable);
					return ErrorResponse.Success;
				}
				return ErrorResponse.ItemFault;
			}
		}


		/// <summary>
		/// reads from a name or an alias of a 32 bit floating point strategy variable.
		/// </summary>
		/// <param name="sTag">name or alias to read</param>
		/// <param name="bTagIsPointer">true to indicate pointer access of the Tag</param>
		/// <param name="f32Variable">out value of the read</param>
		/// <returns>element of ErrorResponse</returns>
		public ErrorResponse Read32BitFloatVariable(string sTag, bool bTagIsPointer,
													out float f32Variable)
		{
			lock (objLock)
			{
				f32Variable = 0.0F;
				Item[] aryItem = NewItemList(1);
				aryItem[0].SetRead(sTag, bTagIsPointer ? Item.eItemTypes.pfloat32 : Item.eItemTypes.float32);
				ErrorResponse eResponse = ReadGroupItems(aryItem, 0, aryItem.Length);
				if (eResponse != ErrorResponse.Success)
				{
					return eResponse;
				}

				if (aryItem[0].bSuccess == true)
				{
					aryItem[0].GetData(out f32Variable);
					return ErrorResponse.Success;
				}
				return ErrorResponse.ItemFault;
			}
		}


		/// <summary>
		/// reads from a name or an alias of a up timer strategy variable.
		/// </summary>
		/// <param name="sTag">name or alias to read</param>
		/// <param name="bTagIsPointer">true to indicate pointer access of the Tag</param>
		/// <param name="f32Variable">xx.yy out value of the read</param>
		/// <returns>element of ErrorResponse</returns>
		public ErrorResponse ReadUpTimerVariable(string sTag, bool bTagIsPointer,
													out float f32Variable)
		{
			lock (objLock)
			{
				f32Variable = 0.0F;
				Item[] aryItem = NewItemList(1);
				// Up timers are read as a float in the xx.yy form noted above, the same way as a
				// plain float variable but with the up timer item type.
				aryItem[0].SetRead(sTag, bTagIsPointer ? Item.eItemTypes.puptimer : Item.eItemTypes.uptimer);
				ErrorResponse eResponse = ReadGroupItems(aryItem, 0, aryItem.Length);
				if (eResponse != ErrorResponse.Success)
				{
					return eResponse;
				}

				if (aryItem[0].bSuccess == true)
				{
					aryItem[0].GetData(out f32Variable);
					return ErrorResponse.Success;
				}
				return ErrorResponse.ItemFault;
			}
		}


		/// <summary>
		/// reads from a name or an alias of a down timer strategy variable.
		/// </summary>
		/// <param name="sTag">name or alias to read</param>
		/// <param name="bTagIsPointer">true to indicate pointer access of the Tag</param>
		/// <param name="f32Variable">xx.yy out value of the read</param>
		/// <returns>element of ErrorResponse</returns>
		public ErrorResponse ReadDownTimerVariable(string sTag, bool bTagIsPointer,
													out float f32Variable)
		{
			lock (objLock)
			{
				f32Variable = 0.0F;
				Item[] aryItem = NewItemList(1);
				// Down timers use the same float form as up timers; only the item type differs.
				aryItem[0].SetRead(sTag, bTagIsPointer ? Item.eItemTypes.pdowntimer : Item.eItemTypes.downtimer);
				ErrorResponse eResponse = ReadGroupItems(aryItem, 0, aryItem.Length);
				if (eResponse != ErrorResponse.Success)
				{
					return eResponse;
				}

				if (aryItem[0].bSuccess == true)
				{
					aryItem[0].GetData(out f32Variable);
					return ErrorResponse.Success;
				}
				return ErrorResponse.ItemFault;
			}
		}


		/// <summary>
		/// reads from a name or an alias of a strategy string variable.
		/// </summary>
		/// <param name="sTag">name or alias to read</param>
		/// <param name="bTagIsPointer">true to indicate pointer access of the Tag</param>
		/// <param name="sVariable">out value of the read</param>
		/// <returns>element of ErrorResponse</returns>
		public ErrorResponse ReadStringVariable(string sTag, bool bTagIsPointer,
												out string sVariable)
		{
			lock (objLock)
			{
				sVariable = "";
				Item[] aryItem = NewItemList(1);
				aryItem[0].SetRead(sTag, bTagIsPointer ? Item.eItemTypes.pstringvariable : Item.eItemTypes.stringvariable);
				ErrorResponse eResponse = ReadGroupItems(aryItem, 0, aryItem.Length);
				if (eResponse != ErrorResponse.Success)
				{
					return eResponse;
				}

				if (aryItem[0].bSuccess == true)
				{
					aryItem[0].GetData(out sVariable);
					return ErrorResponse.Success;
				}
				return ErrorResponse.ItemFault;
			}
		}


		/// <summary>
		/// reads from a name or an alias of a strategy string variable.
		/// </summary>
		/// <param name="sTag">name or alias to read</param>
		/// <param name="bTagIsPointer">true to indicate pointer access of the Tag</param>
		/// <param name="byaryVariable">out buffer to hold the variable</param>
		/// <returns>element of ErrorResponse</returns>
		public ErrorResponse ReadStringVariableBinary(string sTag, bool bTagIsPointer,
														out byte[] byaryVariable)
		{
			lock (objLock)
			{
				// On failure the caller gets null, not an empty array, so the result must be
				// checked before it is used.
				byaryVariable = null;
				Item[] aryItem = NewItemList(1);
				// This requests the binary string item types, whose data ReadGroupItems keeps as
				// raw bytes instead of a decoded string.
				aryItem[0].SetRead(sTag, bTagIsPointer ? Item.eItemTypes.pstringvariablebinary : Item.eItemTypes.stringvariablebinary);
				ErrorResponse eResponse = ReadGroupItems(aryItem, 0, 1);
				if (eResponse != ErrorResponse.Success)
				{
					return eResponse;
				}

				if (aryItem[0].bSuccess == true)
				{
					byte[][] by2daryVariable;
					// Binary string data always comes back as an array of byte arrays so tables
					// and single strings share one shape; a single variable uses only the first
					// entry.
					aryItem[0].GetDataBinaryString(out by2daryVariable);
					byaryVariable = by2daryVariable[0];
					return ErrorResponse.Success;
				}
				return ErrorResponse.ItemFault;
			}
		}


		/// <summary>
		/// Reads a table of a 32 bit integer strategy variable.
		/// </summary>
		/// <param name="sTag">name or alias to read</param>
		/// <param name="bTagIsPointer">true to indicate pointer access of this tag</param>
		/// <param name="i32StartIndex">index from 0 to start reading</param>
		/// <param name="i32Quantity">number of indexes to read</param>
		/// <param name="i32aryTable">variable indexes out</param>
		/// <returns>element of ErrorResponse</returns>
		public ErrorResponse Read32BitIntegerTable(string sTag, bool bTagIsPointer,
														Int32 i32StartIndex, Int32 i32Quantity,
														out Int32[] i32aryTable)
		{
			lock (objLock)
			{
				// Table outputs stay null on any failure, so a null array means the read failed,
				// not that the table was empty.
				i32aryTable = null;
				Item[] aryItem = NewItemList(1);
				// The start index counts from 0 and the quantity is the number of entries wanted,
				// so a start of 2 with a quantity of 3 asks for indexes 2, 3 and 4. Neither is
				// checked here; the device decides whether the range is valid and reports it
				// through bSuccess.
				aryItem[0].SetRead(sTag, bTagIsPointer ? Item.eItemTypes.pinteger32table : Item.eItemTypes.integer32table,
										i32StartIndex, i32Quantity);
				ErrorResponse eResponse = ReadGroupItems(aryItem, 0, aryItem.Length);
				// This unbraced if guards only the return below it; the item check that follows
				// runs only on success.
				if (eResponse != ErrorResponse.Success)
				return eResponse;

				if (aryItem[0].bSuccess == true)
				{
					aryItem[0].GetData(out i32aryTable);
					return ErrorResponse.Success;
				}

				return ErrorResponse.ItemFault;
			}
		}


		/// <summary>
		/// Reads a table of a 64 bit integer strategy variable.
		/// </summary>
		/// <param name="sTag">name or alias to read</param>
		/// <param name="bTagIsPointer">true to indicate pointer access of this tag</param>
		/// <param name="i32StartIndex">index from 0 to start reading</param>
		/// <param name="i32Quantity">number of indexes to read</param>
		/// <param name="i64aryTable">variable indexes out</param>
		/// <returns>element of ErrorResponse</returns>
		public ErrorResponse Read64BitIntegerTable(string sTag, bool bTagIsPointer,
													Int32 i32StartIndex, int i32Quantity,
													out Int64[] i64aryTable)
		{
			lock (objLock)
			{
				i64aryTable = null;
				Item[] aryItem = NewItemList(1);
				aryItem[0].SetRead(sTag, bTagIsPointer ? Item.eItemTypes.pinteger64table : Item.eItemTypes.integer64table,
										i32StartIndex, i32Quantity);
				ErrorResponse eResponse = ReadGroupItems(aryItem, 0, aryItem.Length);
				if (eResponse != ErrorResponse.Success)
				{
					return eResponse;
				}

				if (aryItem[0].bSuccess == true)
				{
					aryItem[0].GetData(out i64aryTable);
					return ErrorResponse.Success;
				}

				return ErrorResponse.ItemFault;
			}
		}


		/// <summary>
		/// Reads a table of a 32 bit floating point strategy variable.
		/// </summary>
		/// <param name="sTag">name or alias to read</param>
		/// <param name="bTagIsPointer">true to indicate pointer access of this tag</param>
		/// <param name="i32StartIndex">index from 0 to start reading</param>
		/// <param name="i32Quantity">number of indexes to read</param>
		/// <param name="f32aryTable">variable indexes out</param>
		/// <returns>element of ErrorResponse</returns>
		public ErrorResponse Read32BitFloatTable(string sTag, bool bTagIsPointer,
													Int32 i32StartIndex, int i32Quantity,
													out float[] f32aryTable)
		{
			lock (objLock)
			{
				f32aryTable = null;
				Item[] aryItem = NewItemList(1);
				aryItem[0].SetRead(sTag, bTagIsPointer ? Item.eItemTypes.pfloat32table : Item.eItemTypes.float32table,
										i32StartIndex, i32Quantity);
				ErrorResponse eResponse = ReadGroupItems(aryItem, 0, aryItem.Length);
				if (eResponse != ErrorResponse.Success)
				return eResponse;

				if (aryItem[0].bSuccess == true)
				{
					aryItem[0].GetData(out f32aryTable);
					return ErrorResponse.Success;
				}

				return ErrorResponse.ItemFault;
			}
		}


		/// <summary>
		/// Reads a table of strategy a string variable.
		/// </summary>
		/// <param name="sTag">name or alias to read</param>
		/// <param name="bTagIsPointer">true to indicate pointer access of this tag</param>
		/// <param name="i32StartIndex">index from 0 to start reading</param>
		/// <param name="i32Quantity">number of indexes to read</param>
		/// <param name="saryTable">variable indexes out</param>
		/// <returns>element of ErrorResponse</returns>
		public ErrorResponse ReadStringTable(string sTag, bool bTagIsPointer,
												Int32 i32StartIndex, Int32 i32Quantity,
												out string[] saryTable)
		{
			lock (objLock)
			{
				saryTable = null;
				Item[] aryItem = NewItemList(1);
				aryItem[0].SetRead(sTag, bTagIsPointer ? Item.eItemTypes.pstringtable : Item.eItemTypes.stringtable,
										i32StartIndex, i32Quantity);
				ErrorResponse eResponse = ReadGroupItems(aryItem, 0, aryItem.Length);
				if (eResponse != ErrorResponse.Success)
				return eResponse;

				if (aryItem[0].bSuccess == true)
				{
					aryItem[0].GetData(out saryTable);
					return ErrorResponse.Success;
				}

				return ErrorResponse.ItemFault;
			}
		}


		/// <summary>
		/// Reads a table of a strategy string variable.
		/// </summary>
		/// <param name="sTag">name or alias to read</param>
		/// <param name="bTagIsPointer">true to indicate pointer access of this tag</param>
		/// <param name="i32StartIndex">index from 0 to start reading</param>
		/// <param name="i32Quantity">number of indexes to read</param>
		/// <param name="by2daryTable">variable indexes out, first dim is index, the second is string</param>
		/// <returns>element of ErrorResponse</returns>
		public ErrorResponse ReadStringTableBinary(string sTag, bool bTagIsPointer,
													Int32 i32StartIndex, Int32 i32Quantity,
													out byte[][] by2daryTable)
		{
			lock (objLock)
			{
				by2daryTable = null;
				Item[] aryItem = NewItemList(1);
				// The binary string table item types return each entry's raw bytes, indexed first
				// by table entry and then by byte.
				aryItem[0].SetRead(sTag, bTagIsPointer ? Item.eItemTypes.pstringtablebinary : Item.eItemTypes.stringtablebinary,
										i32StartIndex, i32Quantity);
				ErrorResponse eResponse = ReadGroupItems(aryItem, 0, aryItem.Length);
				if (eResponse != ErrorResponse.Success)
				return eResponse;

				if (aryItem[0].bSuccess == true)
				{
					// Each inner array holds one table entry, so by2daryTable[0] is the entry at
					// i32StartIndex.
					aryItem[0].GetDataBinaryString(out by2daryTable);
					return ErrorResponse.Success;
				}

				return ErrorResponse.ItemFault;
			}
		}


		/// <summary>
		/// reads the statis of a chart object.
		/// </summary>
		public ErrorResponse ReadChartStatus(string sTag, bool bTagIsPointer,
												out eChartStatus eStatus)
		{
			lock (objLock)
			{
				// Stopped is the value left in eStatus on every failure, so a caller cannot tell a
				// stopped chart from a failed read without checking the returned code.
				eStatus = eChartStatus.Stopped;
				Item[] aryItem = NewItemList(1);
				aryItem[0].SetRead(sTag, bTagIsPointer ? Item.eItemTypes.pchart : Item.eItemTypes.chart);
				ErrorResponse eResponse = ReadGroupItems(aryItem, 0, aryItem.Length);
				if (eResponse != ErrorResponse.Success)
				{
					return eResponse;
				}

				if (aryItem[0].bSuccess == true)
				{
					aryItem[0].GetData(out eStatus);
					return ErrorResponse.Success;
				}
			}
			// This return sits outside the lock; it is reached only when the item itself failed,
			// and by then the lock has already been released.
			return ErrorResponse.ItemFault;
		}
	}
}
