using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using System.Net;

namespace ValmeRio.ASPNET.Components
{
	/// <summary>
	/// Looks up MX records for a domain through the Windows DNS API, optionally against one named
	/// DNS server.
	/// </summary>
	internal class DnsMx
	{
		enum ErroCodes
		{
			ERROR_INVALID_DOMAINNAME = 1211,
		}

		enum QueryOptions
		{
			DNS_QUERY_ACCEPT_TRUNCATED_RESPONSE		= 0x00000001,	// Allow Truncated Response
			DNS_QUERY_BYPASS_CACHE					= 0x00000008,	// Bypass cache. For TCP type operations will also cause response
			DNS_QUERY_DONT_RESET_TTL_VALUES			= 0x00100000,	// Do not set TTL value
			DNS_QUERY_NO_HOSTS_FILE					= 0x00000040,	// Dont read HOST file from disk
			DNS_QUERY_NO_LOCAL_NAME					= 0x00000020,	// Do not read LOCAL FILE
			DNS_QUERY_NO_NETBT						= 0x00000080,	// Dont try NETBT lookup
			DNS_QUERY_NO_RECURSION					= 0x00000004,	// Non recursive call
			DNS_QUERY_NO_WIRE_QUERY					= 0x00000010,	// Dont send query on wire
			DNS_QUERY_RESERVED						= unchecked((int)0xff000000),	// Reserved for later use
			DNS_QUERY_RETURN_MESSAGE				= 0x00000200,	// Return the response message as well, NULL-ed to save space
			DNS_QUERY_STANDARD						= 0x00000000,	// Regular old UDP
			DNS_QUERY_TREAT_AS_FQDN					= 0x00001000,	// Don't append suffix
			DNS_QUERY_USE_TCP_ONLY					= 0x00000002,	// Only use TCP
			DNS_QUERY_WIRE_ONLY						= 0x00000100	// Only on wire
		}

		enum QueryTypes
		{
			DNS_TYPE_MX								= 0x000f,	  // mail exchange
		}

		/// <summary>
		/// Field order and sizes must match the native DNS record layout for MX data, since
		/// PtrToStructure copies it byte for byte.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
			private struct UnManaged_MXRecord 
		{
			public IntPtr pNext;    //Ptr to next record in the Record-'Linked-Array'
			public string pName;    //Record Name
			public short wType;     //Record Typ as Int16 number
			public short wDataLength;
			public int flags;
			public int dwTtl;
			public int dwReserved;
			public IntPtr pNameExchange;
			public short wPreference;
			public short Pad;
		}

		[StructLayout(LayoutKind.Sequential)] 
		private struct IP4_ARRAY
		{
			public int AddrCount;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst=1)]
			public int[] AddrArray;
		}

		[DllImport("dnsapi", EntryPoint="DnsQuery_W", CharSet=CharSet.Unicode, ExactSpelling=true, SetLastError=true)]
			private static extern int DnsQueryWithDNSServer([MarshalAs(UnmanagedType.VBByRefStr)]ref string pszName,
															QueryTypes wType, 
															QueryOptions options, 
															IntPtr aipServers, 
															ref IntPtr ppQueryResults, 
															int pReserved);

		[DllImport("dnsapi", EntryPoint="DnsQuery_W", CharSet=CharSet.Unicode, ExactSpelling=true, SetLastError=true)]
			private static extern int DnsQuery([MarshalAs(UnmanagedType.VBByRefStr)]ref string pszName,
											   QueryTypes wType, 
											   QueryOptions options, 
											   int aipServers, 
											   ref IntPtr ppQueryResults, 
											   int pReserved);

		[DllImport("dnsapi",CharSet=CharSet.Auto, SetLastError=true)]
			private static extern void DnsRecordListFree(IntPtr pRecordList, int FreeType);



		#region Constructors & Destructors *******************
		public DnsMx()
		{
			Init();
		}
		#endregion

		#region Private Methods ******************************
		private void Init()
		{
		}
		#endregion

		#region Public Methods *******************************
		/// <summary>
		/// Returns an empty list when the query fails with any error other than an invalid domain
		/// name, which throws instead.
		/// </summary>
		public static MXRecordList GetMXRecords(string domain, string DnsServer)
		{
			int iError = 0;
			IntPtr ptrRecord		= IntPtr.Zero;
			IntPtr ptrHolder		= IntPtr.Zero;

			//check if we have Win NT else throw error
			if(Environment.OSVersion.Platform != PlatformID.Win32NT)
			{
				throw new NotSupportedException();
			}

			//Declaration of variables
			UnManaged_MXRecord oRecord;
			MXRecordList oRecords = new MXRecordList();
			IntPtr ptrDNS = IntPtr.Zero;

			if(DnsServer != null && DnsServer.Length > 0)
			{
				IPHostEntry oDns = Dns.Resolve(DnsServer);
				IPAddress[] aIPAddresses = oDns.AddressList;
			
				if(aIPAddresses.Length > 0)
				{
					IP4_ARRAY srvList = new IP4_ARRAY();
					srvList.AddrCount	= aIPAddresses.Length;
					srvList.AddrArray	= new int[aIPAddresses.Length];
					int i=0;
					foreach(IPAddress ip in aIPAddresses)
					{
						// IPAddress.Address gives the IPv4 address as an int in network byte
						// order, which matches the form DnsQuery_W expects for server addresses.
						srvList.AddrArray[i++] = (int) ip.Address;
					}
					int sz = Marshal.SizeOf(typeof(int));
					// One int for AddrCount plus one per address; with 2 addresses and 4-byte ints
					// this gives 4 + 4*2 = 12 bytes.
					int rsz = sz + sz*srvList.AddrCount;
					ptrDNS = Marshal.AllocCoTaskMem(rsz);
					Marshal.StructureToPtr(srvList, ptrDNS, false);
					// The struct holds room for one address only, so all of them are copied after the count.
					Marshal.Copy(srvList.AddrArray, 0, IntPtr.Add(ptrDNS, sz), srvList.AddrCount);
				}
				else
				{
					ptrDNS = IntPtr.Zero;				
				}
			}
			else
			{
				ptrDNS = IntPtr.Zero;
			}
									  
			// BYPASS_CACHE sends the query even when a cached answer exists, so results reflect
			// current DNS data.
			iError = DnsQueryWithDNSServer(ref domain,QueryTypes.DNS_TYPE_MX,QueryOptions.DNS_QUERY_BYPASS_CACHE,ptrDNS,ref ptrRecord,0);
			// FreeCoTaskMem ignores a zero pointer, so this is safe when no server was named.
			Marshal.FreeCoTaskMem(ptrDNS);

			if(iError != 0)
			{
				//ERROR_INVALID_DOMAINNAME
				ErroCodes oErrorCode = (ErroCodes)iError;
				if(oErrorCode == ErroCodes.ERROR_INVALID_DOMAINNAME)
					throw new EmailAddressValidatorException("Invalid Domain!");
			}
			else
			{
				ptrHolder = ptrRecord;
				MXRecord oMxRecord;
				while(!ptrHolder.Equals(IntPtr.Zero))
				{
					oRecord = (UnManaged_MXRecord)Marshal.PtrToStructure(ptrHolder,typeof(UnManaged_MXRecord));
					// The returned list can hold other record types, such as additional A records,
					// so only MX entries are kept.
					if(oRecord.wType == (short)QueryTypes.DNS_TYPE_MX)
					{
						oMxRecord = new MXRecord();
						oMxRecord.Name		= Marshal.PtrToStringAuto(oRecord.pNameExchange);
						oMxRecord.Priority	= oRecord.wPreference;
						oRecords.Add(oMxRecord);
					}
					// Follows the native linked list until a null next pointer.
					ptrHolder = oRecord.pNext;
				}
				// Releases the native record list (free type 1, DnsFreeRecordList); the managed copies
				// built above stay valid.
				DnsRecordListFree(ptrRecord,1);
			}
			return oRecords;
		}
		#endregion

	
	}
}
