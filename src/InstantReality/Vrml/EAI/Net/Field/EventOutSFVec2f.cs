/*
 * Presents one two-component vector output field of a remote browser, identified by an integer
 * handle. Reads go straight to the browser: both GetValue overloads fetch the current bytes and
 * decode two big-endian floats, into a new array or into the caller's. Notifications flow the
 * other way. The first subscriber, through VrmlEvent or the obsolete delegate methods, registers
 * eventOutSlotDelegate_, and the browser then calls RaiseEvent with a timestamp for both lists.
 * The interest is disposed when both lists are empty, and the finalizer unregisters the handle.
 */
using System;
using System.IO;

namespace InstantReality.Vrml.EAI.Net.Field
{
    using Vrml = global::Vrml;

    internal sealed class EventOutSFVec2f : Vrml.EAI.Field.EventOutSFVec2f
    {
        #region Member Fields

        // The registered event handlers
        private Vrml.EAI.Event.VrmlEventHandler eventHandler_ = null;
        /// <summary>
        /// Created once around RaiseEvent and handed to the browser unchanged on both registration
        /// and disposal.
        /// </summary>
        private AEI.Client.OutSlotDelegate eventOutSlotDelegate_ = null;
        /// <summary>
        /// Obsolete-style subscribers; while this is non-null, browser interest stays registered
        /// even with no VrmlEvent handlers.
        /// </summary>
        private Vrml.EAI.Event.VrmlEventDelegate eventDelegate_ = null;

        // The current user data
        private Object                      userData_ = null;

        // The owning browser and field handle
        private Browser browser_ = null;
        /// <summary>
        /// The browser's key for this field and all that equality and hashing consider.
        /// </summary>
        private int handle_ = 0;

        #endregion

        #region Constructor

        /// <summary>
        /// Creates the field for the given browser and handle.
        /// </summary>
        internal EventOutSFVec2f(Browser browser, int handle)
        {
            this.browser_ = browser;
            this.handle_ = handle;

            this.eventOutSlotDelegate_ = new AEI.Client.OutSlotDelegate(this.RaiseEvent);
        }

        #endregion

        #region Public Events

        /// <summary>
        /// Event registering for when a field has an event. This would normally be handled
        /// in the field class but this class uses the event mechanism internally for all
        /// field events.
        /// </summary>
        /// <spec>ISO-IEC-14772-1, VrmlEvent.html</spec>
        public override event Vrml.EAI.Event.VrmlEventHandler VrmlEvent
        {
            add
            {
                // The lock covers the empty check, the registration and the add, so two threads
                // subscribing first do not both register.
                lock (this)
                {
                    // Either list being non-empty means interest is already held.
                    if (this.eventHandler_ == null && this.eventDelegate_ == null)
                    {
                        this.browser_.RegisterOutSlotInterest(this.handle_, this.eventOutSlotDelegate_);
                    }

                    this.EventHandler += value;
                }
            }
            remove
            {
                lock (this)
                {
                    // After the last handler goes, Delegate.Remove produces null, which lets the
                    // check below succeed.
                    this.EventHandler -= value;

                    if (this.eventHandler_ == null && this.eventDelegate_ == null)
                    {
                        this.browser_.DisposeOutSlotInterest(this.handle_, this.eventOutSlotDelegate_);
                    }
                }
            }
        }

        /// <summary>
        /// Subscription changes use compare-and-swap instead of a lock: build a new delegate from
        /// the current one, store it only if the field is unchanged, and otherwise retry with the
        /// newer value.
        /// </summary>
        private event Vrml.EAI.Event.VrmlEventHandler EventHandler
        {
            add
            {
                Vrml.EAI.Event.VrmlEventHandler lOldHandler;
                Vrml.EAI.Event.VrmlEventHandler lNewHandler;
                Vrml.EAI.Event.VrmlEventHandler lCurrentHandler;

                lCurrentHandler = this.eventHandler_;

                do
                {
                    lOldHandler = lCurrentHandler;
                    lNewHandler = (Vrml.EAI.Event.VrmlEventHandler) Delegate.Combine(lOldHandler, value);
                    // CompareExchange returns the previous field value; equality with the snapshot
                    // confirms that this thread's delegate was stored.
                    lCurrentHandler = System.Threading.Interlocked.CompareExchange(ref this.eventHandler_, lNewHandler, lOldHandler);
                } while (lCurrentHandler != lOldHandler);
            }
            remove
            {
                Vrml.EAI.Event.VrmlEventHandler lOldHandler;
                Vrml.EAI.Event.VrmlEventHandler lNewHandler;
                Vrml.EAI.Event.VrmlEventHandler lCurrentHandler;

                lCurrentHandler = this.eventHandler_;

                do
                {
                    lOldHandler = lCurrentHandler;
                    // A value that was never added leaves the list unchanged.
                    lNewHandler = (Vrml.EAI.Event.VrmlEventHandler) Delegate.Remove(lOldHandler, value);
                    lCurrentHandler = System.Threading.Interlocked.CompareExchange(ref this.eventHandler_, lNewHandler, lOldHandler);
                } while (lCurrentHandler != lOldHandler);
            }
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Only stored; each event created by RaiseEvent carries the value held at that moment.
        /// </summary>
        public override object UserData
        {
            set { userData_ = value; }
            get { return userData_; }
        }

        #endregion

        #region Private Events

        /// <summary>
        /// Same lock-free pattern over eventDelegate_, reached through AddVrmlEventDelegate and
        /// RemoveVrmlEventDelegate.
        /// </summary>
        [Obsolete]
        private event Vrml.EAI.Event.VrmlEventDelegate OnEvent
        {
            add
            {
                Vrml.EAI.Event.VrmlEventDelegate lOldDelegate;
                Vrml.EAI.Event.VrmlEventDelegate lNewDelegate;
                Vrml.EAI.Event.VrmlEventDelegate lCurrentDelegate;

                lCurrentDelegate = this.eventDelegate_;

                do
                {
                    lOldDelegate = lCurrentDelegate;
                    lNewDelegate = (Vrml.EAI.Event.VrmlEventDelegate) Delegate.Combine(lOldDelegate, value);
                    lCurrentDelegate = System.Threading.Interlocked.CompareExchange(ref this.eventDelegate_, lNewDelegate, lOldDelegate);
                } while (lCurrentDelegate != lOldDelegate);
            }
            remove
            {
                Vrml.EAI.Event.VrmlEventDelegate lOldDelegate;
                Vrml.EAI.Event.VrmlEventDelegate lNewDelegate;
                Vrml.EAI.Event.VrmlEventDelegate lCurrentDelegate;

                lCurrentDelegate = this.eventDelegate_;

                do
                {
                    lOldDelegate = lCurrentDelegate;
                    lNewDelegate = (Vrml.EAI.Event.VrmlEventDelegate) Delegate.Remove(lOldDelegate, value);
                    lCurrentDelegate = System.Threading.Interlocked.CompareExchange(ref this.eventDelegate_, lNewDelegate, lOldDelegate);
                } while (lCurrentDelegate != lOldDelegate);
            }
        }

        #endregion

        #region Destructor

        /// <summary>
        /// Finalizer
        /// </summary>
        ~EventOutSFVec2f()
        {
            try
            {
                // The catch-all keeps an exception from escaping the finalizer, where it would
                // terminate the process.
                this.browser_.UnregisterField(this.handle_);
            }
            catch
            {
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
		/// Returns a copy of the vector value with 2 items; the X followed by the
		/// Y value.
		/// </summary>
		/// <returns>
		/// The array containing the values.
		/// </returns>
		/// <spec>ISO-IEC-14772-1, VrmlFieldReading.html</spec>
        public override float[] GetValue()
        {
            Byte[]              lBuffer = null;
            MemoryStream        lMemoryStream;
            Hermes.BigEndianBinaryReader lDataStream;
            // A fresh two-element array per call, so callers can keep it.
            float[]             lReturn = new float[2];

            try
            {
                lBuffer = this.browser_.GetFieldValue(this.handle_);
                lMemoryStream = new MemoryStream(lBuffer);
                lDataStream = new Hermes.BigEndianBinaryReader(lMemoryStream);

                // Example: bytes 3F 80 00 00 40 00 00 00 decode to x = 1.0 and y = 2.0; bytes
                // after the first eight are ignored.
                lReturn[0] = lDataStream.ReadSingle();
                lReturn[1] = lDataStream.ReadSingle();
            }
            catch (IOException ex)
            {
                // Only the message is kept; exceptions other than IOException are not caught.
                throw new Vrml.EAI.ConnectionException(ex.Message);
            }

            return lReturn;
        }

        /// <summary>
		/// Returns the vector value in the given array. The size of the array
		/// will need to be greater than or equal to the registered size of the field type.
		/// If it is not, unexpected array exceptions may be generated.
		/// </summary>
		/// <param name="vec">
		/// The array containing the values.
		/// </param>
		/// <spec>ISO-IEC-14772-1, VrmlFieldReading.html</spec>
        public override void GetValue(Single[] vec)
        {
            // Fills the caller's array rather than allocating, reading the same layout as the
            // overload above.
            Byte[]              lBuffer = null;
            MemoryStream        lMemoryStream ;
            Hermes.BigEndianBinaryReader lDataStream ;

            try
            {
                lBuffer = this.browser_.GetFieldValue(this.handle_);
                lMemoryStream = new MemoryStream(lBuffer);
                lDataStream = new Hermes.BigEndianBinaryReader(lMemoryStream);

                // vec needs at least two elements; with one, vec[0] is overwritten before vec[1]
                // throws an unwrapped IndexOutOfRangeException.
                vec[0] = lDataStream.ReadSingle();
                vec[1] = lDataStream.ReadSingle();
            }
            catch (IOException ex)
            {
                throw new Vrml.EAI.ConnectionException(ex.Message);
            }
        }
        
        [Obsolete]
        public override void AddVrmlEventDelegate(Vrml.EAI.Event.VrmlEventDelegate vrmlEventDelegate)
        {
            lock (this)
            {
                // Registration happens only on the first subscriber of either kind, matching
                // VrmlEvent.
                if (this.eventHandler_ == null && this.eventDelegate_ == null)
                {
                    this.browser_.RegisterOutSlotInterest(this.handle_, this.eventOutSlotDelegate_);
                }

                this.OnEvent += vrmlEventDelegate;
            }
        }

        [Obsolete]
        public override void RemoveVrmlEventDelegate(Vrml.EAI.Event.VrmlEventDelegate vrmlEventDelegate)
        {
            lock (this)
            {
                // Removal precedes the test, so interest ends with the last subscriber.
                this.OnEvent -= vrmlEventDelegate;

                if (this.eventHandler_ == null && this.eventDelegate_ == null)
                {
                    this.browser_.DisposeOutSlotInterest(this.handle_, this.eventOutSlotDelegate_);
                }
            }
        }

        /// <summary>
        /// Determines value equality
        /// </summary>
        public override bool Equals(object other)
        {
            // Null and other field types compare unequal; matching handles compare equal.
            if (other is EventOutSFVec2f == false)
            {
                return false;
            }

            return this.handle_ == ((EventOutSFVec2f) other).handle_;
        }

        /// <summary>
        /// Determines value equality
        /// </summary>
        public bool Equals(EventOutSFVec2f other)
        {
            return other != null && this.handle_ == other.handle_;
        }

        /// <summary>
        /// This is implemented as it used used to keep an index.
        /// </summary>
        public override int GetHashCode()
        {
            // Keeps hashing consistent with the handle-only Equals.
            return this.handle_;
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// The registered delegate is called with the event object
        /// </summary>
        /// <param name="timestamp"></param>
        private void RaiseEvent(double timestamp)
        {
            // Called by the browser when it signals the field; obsolete delegates are called first
            // with a VrmlEvent, then handlers with this as sender.
            if (this.eventDelegate_ != null)
            {
                try
                {
                    this.eventDelegate_(new Vrml.EAI.Event.VrmlEvent(this, timestamp, this.userData_));
                }
                catch
                {
                }
            }

            if (this.eventHandler_ != null)
            {
                // A throwing subscriber is swallowed so its exception reaches neither the browser
                // callback nor the other list; later members of the same multicast list miss that
                // event.
                try
                {
                    this.eventHandler_(this, new Vrml.EAI.Event.VrmlEventArgs(timestamp, this.userData_));
                }
                catch
                {
                }
            }
        }
        #endregion

    }
}
