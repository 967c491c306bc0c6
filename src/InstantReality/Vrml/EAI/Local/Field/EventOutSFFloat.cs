namespace InstantReality.Vrml.EAI.Local.Field {
using System;
using System.Runtime.InteropServices;

using Vrml;
using global::Vrml.EAI.Event;
using global::Vrml.EAI.Field;


/// <summary>
/// This class provides methods to interact with fields. This covering sending, recieving, and registering
/// for events based on this objects type.
///
/// <para>
/// For a complete reference to available methods see <see cref="NodeImpl"/>.
/// </para>
/// </summary>
internal sealed class EventOutSFFloat : global::Vrml.EAI.Field.EventOutSFFloat, IDisposable  {

	/// <summary>
	/// The constructor only needs to be called by the node this belongs too.
	/// </summary>
	/// <param name="node">the <see cref="InternalNode"/> that created the field</param>
	/// <param name="field">the native handle for the field</param>
	internal EventOutSFFloat(InternalNode node, IntPtr field) {
		// The node reference keeps the owning node reachable for as long as this wrapper lives.
		// Dispose drops it.
		this.node_ = node;
		this.field_ = field;
	}
    #region Methods of EventOutSFFloat


    /// <summary>
    /// Gets value.
    /// </summary>
    /// <returns> the value</returns>
    [DllImport("dotNET_link", EntryPoint = "dotNet_SFFloat_GetValue", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
    private static extern float internal_GetValue( IntPtr field );

    /// <seealso cref="Vrml.EAI.Field.EventOutSFFloat.GetValue()"/>
    public override float GetValue() {
    	// Dispose zeroes field_, so a zero handle here means the wrapper was disposed.
    	if ( field_ == IntPtr.Zero )
    		throw new InvalidEventOutException();

		return internal_GetValue( field_ );
    }

	#endregion // Methods of EventOutSFFloat
	#region VrmlEvent


    /// <summary>
    /// Add VrmlEvent eventhandler method.
    /// </summary>
    /// <remarks>
    /// When an event is read from the browser the passed methods will be invoked.
    /// </remarks>
    public override event VrmlEventHandler VrmlEvent {
        add {
            if ( field_ == IntPtr.Zero )
            	throw new InvalidEventOutException();

			// The check for "no subscribers yet", the native start and the add run under one lock,
			// so only one native listener is started for both lists.
			lock ( this ) {
				if ( vrmlEvent_ == null
                    && onEvent_ == null ) {

					// Native code holds only a function pointer to this delegate. The field keeps
					// it from being collected while the browser may still call it.
					if ( raiseEventDelegate_ == null )
						raiseEventDelegate_ = new RaiseEventDelegate( RaiseEvent );

					listener_ = internal_StartEvents( field_, raiseEventDelegate_ );
				}

				vrmlEvent_ += value;
			}
        }
        remove {

            if ( field_ == IntPtr.Zero )
            	throw new InvalidEventOutException();

            lock ( this ) {

                vrmlEvent_ -= value;

                if ( vrmlEvent_ == null
                    && onEvent_ == null ) {
                    // The listener is released only when both this list and the deprecated one are
                    // empty.
                    internal_StopEvents( field_, listener_ );
                    listener_ = IntPtr.Zero;
                }
            }
        }
    }

    private delegate void RaiseEventDelegate( double timestamp );

    private event VrmlEventHandler vrmlEvent_;

    #endregion


   #region UserData


    public override Object UserData {
        get {

            if ( field_ == IntPtr.Zero )
            	throw new InvalidEventOutException();

            return userData_;
        }
        set {
            if ( field_ == IntPtr.Zero )
            	throw new InvalidEventOutException();

            userData_ = value;
        }
    }
    private Object userData_ = null;

	#endregion


	#region Deprecated methods
	#region onEvent


	/// <summary>
	/// Delegates registered using 'AddVrmlEventDelegate'.
	/// </summary>
	/// <remarks>
	/// When an event is read from the browser the registered methods will be invoked.
	/// </remarks>
	[Obsolete]
	private event VrmlEventDelegate onEvent_;


	#endregion


	/// <summary>
	/// A VrmlEventDelegate is used to register a custom event object with EventOutSFFloat.
	/// This is used in the event that a user wants to keep track of user data themselves, instead of
	/// using the UserData property that is in each event out field, also this can be used to register the
	/// same method multiple times.
	///
	/// This method is not CLS compliant.
	/// </summary>
	/// <param name="vrmlEventDelegate">
	/// The delegate that will be invoked when an event is read from
	/// the browser.
	/// </param>
	/// <seealso cref="Vrml.EAI.Field.EventOutSFFloat.AddVrmlEventDelegate(VrmlEventDelegate)"/>
	[Obsolete]
	public override void AddVrmlEventDelegate( VrmlEventDelegate vrmlEventDelegate ) {
		if ( field_ == IntPtr.Zero )
			throw new InvalidEventOutException();

		lock ( this ) {
			if ( vrmlEvent_ == null
				&& onEvent_ == null ) {

				if ( raiseEventDelegate_ == null )
					raiseEventDelegate_ = new RaiseEventDelegate( RaiseEvent );

				listener_ = internal_StartEvents( field_, raiseEventDelegate_ );
			}

			onEvent_ += vrmlEventDelegate;
		}
	}


	/// <summary>
	/// Removes a VrmlEventDelegate that was registered using 'AddVrmlEventDelegate'
	/// </summary>
	///
	/// <seealso cref="Vrml.EAI.Field.EventOutSFFloat.RemoveVrmlEventDelegate(VrmlEventDelegate)"/>
	[Obsolete]
	public override void RemoveVrmlEventDelegate( VrmlEventDelegate vrmlEventDelegate ) {
		if ( field_ == IntPtr.Zero )
			throw new InvalidEventOutException();

		lock ( this ) {
			onEvent_ -= vrmlEventDelegate;

			if ( vrmlEvent_ == null
				&& onEvent_ == null ) {
				internal_StopEvents( field_, listener_ );
				listener_ = IntPtr.Zero;
			}
		}
	}

	#endregion


    #region Run-time support methods


	[DllImport("dotNET_link", EntryPoint = "dotNet_Field_StartEvents", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
    private static extern IntPtr internal_StartEvents( IntPtr field, RaiseEventDelegate raiseEventDelegate );

    /// <summary>
    /// Raises the event.
    /// </summary>
    /// <param name="timestamp">the event timestamp</param>
    private void RaiseEvent( double timestamp ) {

		// Deprecated delegates run before VrmlEvent handlers. userData_ is read per event, so a
		// new UserData value shows up on the next event.
		VrmlEventDelegate onEvent = onEvent_;
		if ( onEvent != null )
			onEvent( new VrmlEvent( this, timestamp, userData_ ) );

		VrmlEventHandler vrmlEvent = vrmlEvent_;
		if ( vrmlEvent != null ) {
			vrmlEvent( this, new VrmlEventArgs( timestamp, userData_ ) );
		}
    }


    [DllImport("dotNET_link", EntryPoint = "dotNet_Field_StopEvents", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
    private static extern void internal_StopEvents( IntPtr field, IntPtr listener );

    /// <summary>
    /// Destructor making sure field's VrmlEvents are propperly released.
    /// </summary>
    ~EventOutSFFloat() {
        Dispose( false );
    }


    /// <summary>
    /// Stop event callback.
    /// </summary>
    public void Dispose() {
        Dispose( true );
        // After an explicit Dispose the finalizer has nothing left to release.
        GC.SuppressFinalize (this);
    }


    private void Dispose( bool disposing ) {
        if ( field_ != IntPtr.Zero ) {

			// The listener must be stopped while field_ still holds the handle the stop call
			// needs.
			if ( listener_ != IntPtr.Zero ) {
				internal_StopEvents( field_, listener_ );
				listener_ = IntPtr.Zero;
			}

			raiseEventDelegate_ = null;
			userData_ = null;
			node_ = null;
			// Zeroing the handle makes a second Dispose do nothing and makes later calls throw.
			field_ = IntPtr.Zero;
			onEvent_ = null;
			vrmlEvent_ = null;
        }
    }


	private RaiseEventDelegate raiseEventDelegate_ = null;
	private InternalNode node_ = null;
	private IntPtr field_ = IntPtr.Zero;
	private IntPtr listener_ = IntPtr.Zero;

	#endregion
} // EventOutSFFloat


} // namespace InstantReality.Vrml.EAI.Local.Field
