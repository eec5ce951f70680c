/*
 * Stores a domain name with its MX record list and keeps such entries in an untyped ArrayList that
 * can be searched by position or by exact name.
 */
using System;
using System.Collections;

namespace ValmeRio.ASPNET.Components
{
	/// <summary>
	/// Holds a domain name together with its list of MX records.
	/// </summary>
	class Domain 
	{
        #region Constructor

        public Domain()
		{
			this.Name = null;
			this.MXRecords = null;
		}

        #endregion

        #region Public Field

        public String Name;
		public MXRecordList MXRecords;

        #endregion

    }


	class DomainList: ArrayList 
	{
        #region Constructor
        public DomainList()
		{
			Init();
		}
        #endregion
        #region Private Methods
        void Init()
		{
		}

        #endregion

        #region Public Methods
        public Domain this[int Index]
		{
			get {return(Domain)base[Index];}
			set {base[Index]=value;}
		}

		//Overload this indexer
		public Domain this[string Key]
		{
			get
			{
				foreach(Domain d in this)
				{
					// The comparison is exact and case-sensitive, and the first matching entry
					// wins; null is returned when no entry matches.
					if(d.Name == Key)
					{
						return(d);
					}
				}
				return null;
			}
			set
			{
				//search the collection
				for(int z=0;z<this.Count;z++)
				{
					if ((this[z]).Name == Key)
					{
						this[z] = value;
						return;
					}
				}
				// Setting a value by a name that no entry has does not add an entry; it throws
				// instead.
				throw(new ArgumentOutOfRangeException("Domain not found"));
			}
		}
        #endregion
	}
}
