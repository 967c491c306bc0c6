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
internal sealed class EventOutSFColor : global::Vrml.EAI.Field.EventOutSFColor, IDisposable  {

	/// <summary>
	/// The constructor only needs to be called by the node this belongs too.
	/// </summary>
	/// <param name="node">the <see cref="InternalNode"/> that created the field</param>
	/// <param name="field">the native handle for the field</param>
	internal EventOutSFColor(InternalNode node, IntPtr field) {
		// The node reference keeps the owning node reachable for as long as this wrapper lives.
		// Dispose drops it.
		this.node_ = node;
		this.field_ = field;
	}
    #region Methods of EventOutSFColor


    /// <summary>
    /// Gets value.
    /// </summary>
    /// <returns> the value</returns>
    [DllImport("dotNET_link", EntryPoint = "dotNet_SFColor_GetValue", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
    private static extern void internal_GetValue( IntPtr field, [Out] float[] value );

    /// <seealso cref="Vrml.EAI.Field.EventOutSFColor.GetValue()"/>
    public override float[] GetValue() {
    	// A zero handle means this wrapper was disposed, so the read is refused.
    	if ( field_ == IntPtr.Zero )
    		throw new InvalidEventOutException();

		// An SFColor has three single-precision components. Each call fills and returns a new
		// three-element array.
		float[] value = new float[ 3 ];

		internal_GetValue( field_, value );

		return value;
    }


    /// <seealso cref="Vrml.EAI.Field.EventOutSFColor.GetValue(float[])"/>
    public override void GetValue( float[] value ) {
    	if ( field_ == IntPtr.Zero )
    		throw new InvalidEventOutException();

		// The native call fills the caller's array in place, so anything shorter than three
		// elements is rejected before the call. Longer arrays are accepted.
		if ( value.Length < 3 )
			throw new ArgumentOutOfRangeException( "value" );


		internal_GetValue( field_, value );
    }

	#endregion // Methods of EventOutSFColor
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

			// One native listener serves both subscriber lists. The first subscriber starts it
			// under the same lock that guards the add.
			lock ( this ) {
				if ( vrmlEvent_ == null
                    && onEvent_ == null ) {

					// Native code keeps only a function pointer to this delegate, so the field
					// keeps it alive while callbacks can still arrive.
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
                    // The listener stops only once neither list has a subscriber left.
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
	/// A VrmlEventDelegate is used to register a custom event object with EventOutSFColor.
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
	/// <seealso cref="Vrml.EAI.Field.EventOutSFColor.AddVrmlEventDelegate(VrmlEventDelegate)"/>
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
	/// <seealso cref="Vrml.EAI.Field.EventOutSFColor.RemoveVrmlEventDelegate(VrmlEventDelegate)"/>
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

		// Deprecated delegates are invoked first, then VrmlEvent handlers. Each gets userData_ as
		// it is when the event arrives.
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
    ~EventOutSFColor() {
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

			// The stop call needs the field handle, so it runs before field_ is cleared.
			if ( listener_ != IntPtr.Zero ) {
				internal_StopEvents( field_, listener_ );
				listener_ = IntPtr.Zero;
			}

			raiseEventDelegate_ = null;
			userData_ = null;
			node_ = null;
			// Once the handle is zero, a repeated Dispose does nothing and all public members
			// throw.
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
} // EventOutSFColor


} // namespace InstantReality.Vrml.EAI.Local.Field
