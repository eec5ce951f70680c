using System;
using System.Collections;

namespace ValmeRio.ASPNET.Components
{
	/// <summary>
	/// Endpoint for a mail transaction.  Part of the DNS name system.
	/// Lists domain and priority for MX records.
	/// </summary>
	public class MXRecord 
	{
        #region Public Methods

        public string Name;
		public int Priority;
		public MXRecord()
		{
			this.Name = null;
			this.Priority = 0;
		}
		
		private MXRecord(string name, int priority)
		{
			this.Name = name;
			this.Priority = priority;
		}

        /// <summary>
        /// For example, Priority 10 and Name "mx1" give "10:mx1".
        /// </summary>
        public override string ToString()
        {
            return this.Priority.ToString() + ":" + this.Name;
        }

        #endregion

    }

	public class MXRecordList: ArrayList 
	{
        #region Constructor

        public MXRecordList()
		{
			Init();
		}

        #endregion

        #region Private Methods
        void Init()
		{
		}

        #endregion

        #region Public Method
        /// <summary>
        /// The cast throws InvalidCastException if a non-MXRecord item was added through the base
        /// collection.
        /// </summary>
        public MXRecord this[int Index]
		{
			get {return((MXRecord)base[Index]);}
			set {base[Index]=value;}
		}

		/// <summary>
		/// Uses a simple exchange sort technique to sort the MX Records by their Priority
		/// </summary>
		public override void Sort()
		{
			//uses the priority field in the MXRecord class to sort the records numerically
			//this in turn sorts the mail servers in their order of priority

			//basic assumption....low priority = fastest mail server

			for(int i=0;i<(this.Count-1);i++)
			{
				// Each pass moves the lowest remaining priority into position i. Equal priorities
				// can swap places, so their original order is not kept.
				for(int z=i;z<this.Count;z++)
				{
					if (this[z].Priority < this[i].Priority)
					{
						MXRecord mxtemp = this[z];
						this[z] = this[i];
						this[i] = mxtemp;
					}
				}
			}
		}

        #endregion;
	}
}
