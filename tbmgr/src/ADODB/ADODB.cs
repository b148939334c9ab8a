/*
 * Declares COM interop interfaces and enums so managed code can call ADO record fields and CDO
 * mail objects through runtime-callable wrappers. ComImport with a Guid binds each interface to
 * the COM interface of that id, so casting a COM object to it queries for that id. The MarshalAs
 * attributes convert values at the boundary: BStr for strings, Struct for VARIANT-typed object
 * values, Interface for returned COM objects. To send mail, a caller fills an IMessage's
 * addresses, subject and bodies, may add attachments by URL and adjust parts through IBodyPart,
 * and then calls Send. Field and Fields expose a recordset's columns through default-member
 * indexing.
 */
namespace ADODB {
	
	/// <summary>
	/// The Field interface represents data of a certain type in a recordset.</summary>
	[System.Runtime.InteropServices.ComImportAttribute()]
	[System.Runtime.InteropServices.GuidAttribute("00000569-0000-0010-8000-00AA006D2EA4")]
	[System.Reflection.DefaultMemberAttribute("Value")]
	public interface Field : Field20, _ADO {
		#region Methods and Properties
		
		// Properties
		
		[System.Runtime.InteropServices.DispIdAttribute(0)]
		object Value {
			// DispId 0 is the automation id of the default member, and DefaultMemberAttribute
			// names Value as well, so both late-bound COM callers and reflection treat reading a
			// Field as reading its Value; the returned VARIANT becomes a CLR object, so a database
			// NULL comes back as DBNull.Value rather than null.
			[System.Runtime.InteropServices.DispIdAttribute(0)]
			[return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Struct)]
			get;
			// The setter takes any CLR object and marshals it into a VARIANT; In marks it
			// input-only, so nothing is marshalled back to the caller's argument.
			[System.Runtime.InteropServices.DispIdAttribute(0)]
			[param: System.Runtime.InteropServices.In()]
			[param: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Struct)]
			set;
		}
		
		#endregion
		
	}
	
	/// <summary>
	/// The Fields collection contains all the Field objects of a Recordset 
	/// object.</summary>
	[System.Runtime.InteropServices.ComImportAttribute()]
	[System.Runtime.InteropServices.GuidAttribute("00000564-0000-0010-8000-00AA006D2EA4")]
	public interface Fields : Fields20, Fields15, _Collection, System.Collections.IEnumerable {
		#region Methods and Properties
		
		// Properties
		
		Field this[[System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Struct)] object Index] {
			// Item is the collection's default member (DispId 0); because Index travels as a
			// VARIANT it can carry either a column name or a zero-based ordinal, as ADO's Fields
			// accepts, and the returned interface pointer is wrapped as a Field.
			[System.Runtime.InteropServices.DispIdAttribute(0)]
			[return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)]
			get;
		}
		
		// Methods
		
		[System.Runtime.InteropServices.DispIdAttribute(5)]
		void Update();
		
		#endregion
		
	}
	
}
namespace CDO {
	
	/// <summary>
	/// Represents the COM type CdoProtocolsAuthentication</summary>
	public enum CdoProtocolsAuthentication {
		
		/// <summary>Represents the COM cdoAnonymous field.</summary>
		cdoAnonymous = 0,
		
		/// <summary>Represents the COM cdoBasic field.</summary>
		cdoBasic = 1,
		
		/// <summary>Represents the COM cdoNTLM field.</summary>
		cdoNTLM = 2,
	}
	
	/// <summary>
	/// Represents the COM type CdoSendUsing</summary>
	public enum CdoSendUsing {
		
		/// <summary>Represents the COM cdoSendUsingPickup field.</summary>
		cdoSendUsingPickup = 1,
		
		/// <summary>Represents the COM cdoSendUsingPort field.</summary>
		cdoSendUsingPort = 2,
	}
	
	/// <summary>The IBodyPart interface is the standard Collaboration Data
	/// Objects (CDO) object that represents a part of a message body.</summary>
	[System.Runtime.InteropServices.ComImportAttribute()]
	[System.Runtime.InteropServices.GuidAttribute("CD000021-8B95-11D1-82DB-00C04FB1625D")]
	public interface IBodyPart {
		#region Methods and Properties
		
		// Properties
		
		string ContentTransferEncoding {
			// The getter and setter share DispId 201, as the get and put of one automation
			// property do; BStr marshalling converts the managed string to and from a COM string
			// on each access, with no manual conversion.
			[System.Runtime.InteropServices.DispIdAttribute(201)]
			[return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]
			get;
			[System.Runtime.InteropServices.DispIdAttribute(201)]
			[param: System.Runtime.InteropServices.In()]
			[param: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]
			set;
		}
		
		/// <summary>
		/// Holds the media type of this part; DispIds here run 201, 202, 204, so each id must match
		/// the COM type and cannot be renumbered in sequence.
		/// </summary>
		string ContentMediaType {
			[System.Runtime.InteropServices.DispIdAttribute(202)]
			[return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]
			get;
			[System.Runtime.InteropServices.DispIdAttribute(202)]
			[param: System.Runtime.InteropServices.In()]
			[param: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]
			set;
		}
		
		/// <summary>
		/// Charset names the character set used for this part's text content.
		/// </summary>
		string Charset {
			[System.Runtime.InteropServices.DispIdAttribute(204)]
			[return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]
			get;
			[System.Runtime.InteropServices.DispIdAttribute(204)]
			[param: System.Runtime.InteropServices.In()]
			[param: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]
			set;
		}
		#endregion
		
	}
	
	/// <summary>The IMessage interface is the standard Collaboration Data 
	/// Objects (CDO) object that contains the content and transport information 
	/// for a message as well as the body of the message.</summary>
	[System.Runtime.InteropServices.ComImportAttribute()]
	[System.Runtime.InteropServices.GuidAttribute("CD000020-8B95-11D1-82DB-00C04FB1625D")]
	public interface IMessage {
		#region Methods and Properties
		
		// Properties
		
		string From {
			// From and To are plain address strings, passed as BSTRs in both directions.
			[System.Runtime.InteropServices.DispIdAttribute(106)]
			[return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]
			get;
			[System.Runtime.InteropServices.DispIdAttribute(106)]
			[param: System.Runtime.InteropServices.In()]
			[param: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]
			set;
		}
		
		string Subject {
			[System.Runtime.InteropServices.DispIdAttribute(120)]
			[return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]
			get;
			[System.Runtime.InteropServices.DispIdAttribute(120)]
			[param: System.Runtime.InteropServices.In()]
			[param: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]
			set;
		}
		
		string To {
			[System.Runtime.InteropServices.DispIdAttribute(121)]
			[return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]
			get;
			[System.Runtime.InteropServices.DispIdAttribute(121)]
			[param: System.Runtime.InteropServices.In()]
			[param: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]
			set;
		}
		
		/// <summary>
		/// TextBody and HTMLBody hold the plain and HTML forms of the body; a message can carry
		/// either or both.
		/// </summary>
		string TextBody {
			[System.Runtime.InteropServices.DispIdAttribute(123)]
			[return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]
			get;
			[System.Runtime.InteropServices.DispIdAttribute(123)]
			[param: System.Runtime.InteropServices.In()]
			[param: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]
			set;
		}
		
		string HTMLBody {
			[System.Runtime.InteropServices.DispIdAttribute(124)]
			[return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]
			get;
			[System.Runtime.InteropServices.DispIdAttribute(124)]
			[param: System.Runtime.InteropServices.In()]
			[param: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]
			set;
		}
		
		/// <summary>
		/// Passed as a COM interface pointer, so assigning it replaces the settings object the
		/// message consults when Send runs.
		/// </summary>
		Configuration Configuration {
			[System.Runtime.InteropServices.DispIdAttribute(127)]
			[return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)]
			get;
			[System.Runtime.InteropServices.DispIdAttribute(127)]
			[param: System.Runtime.InteropServices.In()]
			[param: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)]
			set;
		}
		
		/// <summary>
		/// TextBodyPart, HTMLBodyPart and BodyPart have getters only, so a caller changes a part
		/// through the returned IBodyPart, for example by setting Charset on TextBodyPart, rather
		/// than replacing it.
		/// </summary>
		IBodyPart TextBodyPart {
			[System.Runtime.InteropServices.DispIdAttribute(130)]
			[return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)]
			get;
		}
		
		IBodyPart HTMLBodyPart {
			[System.Runtime.InteropServices.DispIdAttribute(131)]
			[return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)]
			get;
		}
		
		IBodyPart BodyPart {
			[System.Runtime.InteropServices.DispIdAttribute(132)]
			[return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)]
			get;
		}
		
		// Methods
		
		[System.Runtime.InteropServices.DispIdAttribute(151)]
		[return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)]
		IBodyPart AddAttachment([System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string URL, [System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.OptionalAttribute()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string UserName, [System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.OptionalAttribute()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string Password);
		
		/// <summary>
		/// Send transmits the message as configured, so addresses, bodies, attachments and
		/// Configuration must all be set before it is called.
		/// </summary>
		[System.Runtime.InteropServices.DispIdAttribute(158)]
		void Send();
		
		#endregion
		
	}
	
}
