using System;

namespace InstantReality.Vrml.EAI.Local
{
    /// <summary>
    /// An implementation based Node to the EAI.
    /// </summary>
	internal sealed class Node : global::Vrml.EAI.Node, IDisposable
    {
        #region Fields

        /// <summary>
        /// Null after Dispose. Every member checks it and throws InvalidNodeException.
        /// </summary>
        internal InternalNode internalNode_;

        #endregion

        #region Constructor

        internal Node(InternalNode internalNode)
        {
            internalNode_ = internalNode;
        }

        #endregion
        
        #region Properties

        public override string Type
        {
            get
            {
                if (internalNode_ == null)
                {
                    throw new global::Vrml.EAI.InvalidNodeException();
                }

                return internalNode_.Type;
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Dispose
        /// </summary>
        ~Node()
        {
            // The finalizer takes the same path as Dispose: the browser is asked to release the
            // node either way.
            Dispose(false);
        }

        /// <summary>
        /// Dispose.
        /// </summary>
        public override void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Dispose.
        /// </summary>
        /// <param name="disposing"></param>
        private void Dispose(bool disposing)
        {
            // Any exception from ReleaseNode is swallowed, so neither Dispose nor the finalizer
            // ever throws. The finally clears the reference in every case.
            try
            {
                if (internalNode_ != null && internalNode_.browser_ != null)
                {
                    internalNode_.browser_.ReleaseNode(this);
                }
            }
            catch
            {
                // EAI specified behaviour states that an InvalidNodeException has to be thrown
                // here if this node has been released before. I.e. not all users do
                // need to call this method.
            }
            finally
            {
                internalNode_ = null;
            }
        }

        /// <summary>
        /// GetEventIn
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public override global::Vrml.EAI.Field.EventIn GetEventIn(string name)
        {
            if (internalNode_ == null)
            {
                throw new global::Vrml.EAI.InvalidNodeException();
            }

            return internalNode_.GetEventIn(name);
        }

        /// <summary>
        /// GetEventOut
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public override global::Vrml.EAI.Field.EventOut GetEventOut(string name)
        {
            if (internalNode_ == null)
            {
                throw new global::Vrml.EAI.InvalidNodeException();
            }

            return internalNode_.GetEventOut(name);
        }

        /// <summary>
        /// If both of the Objects are of the type Vrml.EAI.Node, this 
        /// method just compares the node ptrs for equality.
        /// </summary>
        /// <param name="other">The object to compare with this node.</param>
        public override bool Equals(Object other)
        {
            // Equality compares native pointers, so two wrappers of the same native node are
            // equal. A disposed node equals nothing, not even itself.
            if (!(other is Node))
            {
                return false;
            }

            Node otherNode = (Node)other;
            if (internalNode_ == null || otherNode.internalNode_ == null)
            {
                return false;
            }

            if (internalNode_.node_ == otherNode.internalNode_.node_)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// If both of the Objects are of the type Vrml.EAI.Node, this 
        /// method just compares the node ptrs for equality.
        /// </summary>
        /// <param name="other">The object to compare with this node.</param>
        public bool Equals(Node other)
        {
            if (other == null || internalNode_ == null || other.internalNode_ == null)
            {
                return false;
            }

            if (internalNode_.node_ == other.internalNode_.node_)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Pointer equality implies identity equality.
        /// </summary>
		/// <returns>A hash code derived from the node pointer.</returns>
        public override int GetHashCode()
        {
            // The hash comes from the native pointer, matching Equals. It drops to 0 after
            // Dispose, so a node must not be disposed while it is a key in a hash table.
            if (internalNode_ != null)
            {
                return internalNode_.node_.GetHashCode();
            }
            else
            {
                return 0;
            }
        }

        #endregion
    }
}
