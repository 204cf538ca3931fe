/*
 * Maps rows of the dbo.IndirectCommands table to objects for LINQ to SQL, with a nullable integer
 * ID, a short description and a server-generated row version. The Storage setting on each column
 * lets the DataContext read and write the private fields directly, bypassing the setters.
 */
using System;
using System.ComponentModel;
using System.Data.Linq;
using System.Data.Linq.Mapping;

namespace Dali.Data
{
	[Table(Name="dbo.IndirectCommands")]
	public class IndirectCommands
	{
		#region Entity Relation

		public IndirectCommands()
		{
		}

		#endregion
		
		#region Database Fields

		private System.Nullable<int> _ID;
		
		private string _Description;

		private Binary _Timestamp;

		#endregion

		#region Database Properties

		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_ID", DbType="Int", UpdateCheck=UpdateCheck.Never)]
		public System.Nullable<int> ID
		{
			get
			{
				return this._ID;
			}
			set
			{
				// The setter raises no change events, so LINQ to SQL detects edits by comparing
				// values rather than by notification.
				if ((this._ID != value))
				{
					this._ID = value;
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Description", DbType="NVarChar(20)", UpdateCheck=UpdateCheck.Never)]
		public string Description
		{
			get
			{
				return this._Description;
			}
			set
			{
				if ((this._Description != value))
				{
					this._Description = value;
				}
			}
		}
		
		/// <summary>
		/// SQL Server sets this rowversion on each insert and update. AutoSync.Always makes LINQ to
		/// SQL read it back after every submit, and IsVersion makes it the column used to detect
		/// concurrent edits.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Timestamp", AutoSync=AutoSync.Always, DbType="rowversion NOT NULL", CanBeNull=false, IsDbGenerated=true, IsVersion=true, UpdateCheck=UpdateCheck.Never)]
		public Binary Timestamp
		{
			get
			{
				return this._Timestamp;
			}
			set
			{
				if ((this._Timestamp != value))
				{
					this._Timestamp = value;
				}
			}
		}

		#endregion
	}
}
