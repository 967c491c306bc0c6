/*
 * Wraps one node-valued output field of a remote browser, identified by an integer handle, and
 * turns the browser's notifications into .NET events. Callers subscribe through the VrmlEvent
 * event or the obsolete delegate methods. The first subscriber of either kind registers
 * eventOutSlotDelegate_ with the browser, and the interest is disposed once both delegate fields
 * are empty again. While registered, the browser calls RaiseEvent with a timestamp, which notifies
 * both subscriber lists with UserData attached. GetValue pulls the current value as big-endian
 * bytes and resolves it to a node through the browser, and the finalizer unregisters the handle.
 */
using System;
using System.IO;
using System.Text;

namespace InstantReality.Vrml.EAI.Net.Field
{
    using Vrml = global::Vrml;

	internal sealed class EventOutSFNode : Vrml.EAI.Field.EventOutSFNode
    {
        #region Member Fields

        // The registered event handlers
		private Vrml.EAI.Event.VrmlEventHandler   eventHandler_ = null;
		/// <summary>
		/// Built once in the constructor around RaiseEvent; the same instance is passed to
		/// RegisterOutSlotInterest and later to DisposeOutSlotInterest.
		/// </summary>
		private AEI.Client.OutSlotDelegate eventOutSlotDelegate_ = null;
        /// <summary>
        /// Holds subscribers added through the obsolete delegate methods, which take a single
        /// VrmlEvent unlike eventHandler_; the two fields together decide whether browser interest
        /// is held.
        /// </summary>
        private Vrml.EAI.Event.VrmlEventDelegate eventDelegate_ = null;

		// The current user data
		private Object                      userData_         = null;

		// The owning browser and field handle
		private Browser                   browser_ = null;
        /// <summary>
        /// Names this field in every browser call and is the only state Equals and GetHashCode look
        /// at.
        /// </summary>
        private int					   handle_  = 0;

        #endregion

        #region Constructor

        /// <summary>
		/// Creates the field for the given browser and handle.
		/// </summary>
		internal EventOutSFNode(Browser browser, int handle)
		{
            this.browser_ = browser;
            this.handle_ = handle;

			// Bound before any subscription exists, so every register and dispose call below
			// passes the same non-null callback.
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
                // The lock makes the emptiness test, the browser registration and the add a single
                // step, so two first subscribers arriving together register interest once.
                lock (this)
                {
                    // Interest is registered only when neither subscriber list holds anything yet,
                    // that is, when the count of subscribers of either kind goes from zero to one.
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
                    // Removing first lets the test below see the list without this handler;
                    // Delegate.Remove returns null when the last one leaves, which is what makes
                    // the test true.
                    this.EventHandler -= value;

                    if (this.eventHandler_ == null && this.eventDelegate_ == null)
                    {
                        this.browser_.DisposeOutSlotInterest(this.handle_, this.eventOutSlotDelegate_);
                    }
                }
            }
		}

        /// <summary>
        /// Lock-free add and remove for eventHandler_: each pass builds a new delegate from a
        /// snapshot and publishes it with CompareExchange, retrying on whatever another thread
        /// wrote in between.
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
                    // Delegates are immutable, so Combine yields a new invocation list and a
                    // failed swap leaves the snapshot untouched for the next try.
                    lNewHandler = (Vrml.EAI.Event.VrmlEventHandler) Delegate.Combine(lOldHandler, value);
                    // CompareExchange hands back the value the field held; if it differs from the
                    // snapshot, another writer got there first and the loop repeats with that
                    // newer value.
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
                    // Delegate.Remove drops the last occurrence of value and returns the list
                    // unchanged when value is not in it.
                    lNewHandler = (Vrml.EAI.Event.VrmlEventHandler) Delegate.Remove(lOldHandler, value);
                    lCurrentHandler = System.Threading.Interlocked.CompareExchange(ref this.eventHandler_, lNewHandler, lOldHandler);
                } while (lCurrentHandler != lOldHandler);
            }
        }

		#endregion

        #region Public Properties

        /// <summary>
        /// Only stored here; RaiseEvent copies the current value into each event it builds, so a
        /// change affects events raised afterwards.
        /// </summary>
        public override object UserData
        {
            set { userData_ = value; }
            get { return userData_; }
        }

        #endregion

        #region Private Events
        
        /// <summary>
        /// Same compare-and-swap pattern as EventHandler, applied to eventDelegate_ and reached
        /// only through AddVrmlEventDelegate and RemoveVrmlEventDelegate.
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
        ~EventOutSFNode()
        {
            try
            {
                // Errors are swallowed because an exception escaping a finalizer terminates the
                // process.
                this.browser_.UnregisterField(this.handle_);
            }
            catch
            {
            }
        }

		#endregion

		#region Public Methods
        
        /// <summary>
		/// Returns a reference to the node which this field currently contains.
		/// </summary>
		/// <spec>ISO-IEC-14772-1, VrmlFieldReading.html</spec>
        public override Vrml.EAI.Node GetValue()
        {
            Vrml.EAI.Node             lReturn;
            Byte[]                    lBuffer;
            MemoryStream              lByteStream;
            Hermes.BigEndianBinaryReader  lDataStream;
            Int32                     lId;

            try
            {
                // The browser supplies the raw value bytes for this handle; every integer in them
                // is read big-endian.
                lBuffer = this.browser_.GetFieldValue(this.handle_);
                lByteStream = new MemoryStream(lBuffer);
                lDataStream = new Hermes.BigEndianBinaryReader(lByteStream);

                lId = lDataStream.ReadInt32();

                // An id of 0 stands for an empty field and yields null with nothing more read.
                if (lId == 0)
                {
                    lReturn = null;
                }
                else
                {
                    Int32   lLength;
                    Byte[]  lTypeBytes;
                    String  lNodeType;

                    // The node type name is sent as a big-endian length prefix followed by that many
                    // UTF-8 bytes. For example, length 4 is followed by 4 name bytes.
                    lLength = lDataStream.ReadInt32();
                    lTypeBytes = lDataStream.ReadBytes(lLength);
                    lNodeType = Encoding.UTF8.GetString(lTypeBytes);
                    // Example: id 12, then length 5 and the five bytes of Shape, results in the
                    // call AcquireNode(12, "Shape").
                    lReturn = this.browser_.AcquireNode(lId, lNodeType);
                }
            }
            catch (IOException ex)
            {
                // Only the message moves into the ConnectionException; exceptions of other types
                // pass through unwrapped.
                throw new Vrml.EAI.ConnectionException(ex.Message);
            }

            return lReturn;
        }

        [Obsolete]
		public override void AddVrmlEventDelegate(Vrml.EAI.Event.VrmlEventDelegate vrmlEventDelegate)
        {
            // Mirrors the VrmlEvent add path for the obsolete delegate type and takes the same
            // lock, so both paths agree on when the browser holds interest.
            lock (this)
            {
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
                // Removal comes before the test, as in VrmlEvent, so interest is disposed only
                // after the last subscriber of either kind is gone.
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
            // Null and other field types are never equal; two wrappers with the same handle are
            // equal even if they came from different browsers.
            if (other is EventOutSFNode == false)
            {
                return false;
            }

            return this.handle_ == ((EventOutSFNode) other).handle_;
        }

        /// <summary>
        /// Determines value equality
        /// </summary>
        public bool Equals(EventOutSFNode other)
        {
            return other != null && this.handle_ == other.handle_;
        }

        /// <summary>
        /// This is implemented as it used used to keep an index.
        /// </summary>
        public override int GetHashCode()
        {
            // Matches Equals, which compares handle_ alone, so equal fields share a hash code.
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
            // Invoked by the browser through eventOutSlotDelegate_ with the event time; obsolete
            // delegates get a VrmlEvent first, then handlers get this as sender.
            if (this.eventDelegate_ != null)
            {
                // Each list has its own catch-all, so a throwing subscriber neither reaches the
                // browser callback nor stops the other list; inside one multicast list, a throw
                // still skips the subscribers after it.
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
