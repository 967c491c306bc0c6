using System;
using Net = System.Net;
using IO  = System.IO;
using Hermes;


namespace InstantReality.AEI
{
	/// <summary>
	/// Collects field/index/value records in a buffer and sends them with a count of the records.
	/// </summary>
	internal class SetValueRequest : BaseEvent
	{
		/// <summary>
		/// Type id 233.
		/// </summary>
		public const short TYPE_ID = 233;
		/// <summary>
		/// Counts the records added, not bytes; Size returns the byte length instead.
		/// </summary>
		private 	int 					size_	= 0; 		// int 	size	    
		private 	IO.MemoryStream 		memStream_ = null; 	// uchar 	data[size]
		private 	BigEndianBinaryWriter 	binWriter_ = null;
		
		public SetValueRequest() : base() {
			memStream_ = new IO.MemoryStream();
			binWriter_ = new BigEndianBinaryWriter( memStream_ );
		}

	    	/// <summary>
	    	/// Getter return the current byte size of the actual value array
	    	/// </summary>
		public int Size { 
			get { 
				memStream_.Flush();
				return (int)memStream_.Length;  
			}
		}
	
		public static short ID { get { return TYPE_ID; } }
	
		public override EventType Type {
			get { return BaseEvent.type_SetValueRequest_; }
		}

		/// <summary>
		/// Reinitializes the memory stream (clears buffer).
		/// </summary>
	    	public void Clear() {
			memStream_.Flush();
			memStream_.SetLength( 0 );
			size_ = 0;
		}

	    	/// <summary>
	    	/// Adds a value at a specific index to the value array.
	    	/// </summary>
	    	/// <param name="field"> </param>
	    	/// <param name="index"></param>
		/// <returns>Where to add the data (memstream...). </returns>
		public BigEndianBinaryWriter AddValue( int field, int index ) {
			// Each record begins with the field and the index; the caller writes the value bytes
			// after them through the returned writer.
			size_++;
			binWriter_.Write( field );
			binWriter_.Write( index );
			return binWriter_;
		}

	    	/// <summary>
	    	/// Adds one complete value field to process
	    	/// </summary>
	    	/// <param name="field"> </param>
		/// <returns>Where to add the data (memstream...). </returns>
		public BigEndianBinaryWriter AddValue( int field ) {
			size_++;
			binWriter_.Write( field );
			// An index of -1 marks the record as holding the whole field.
			binWriter_.Write( -1 );
			return binWriter_;
		}
	    	

		protected override void AddFields( IO.BinaryWriter binWriter ) {
			base.AddFields( binWriter );
			
			// The count is followed directly by the buffered records.
			Event.AddFieldInt( binWriter, this.size_ );
			
			// Only Length bytes are written because GetBuffer can return a larger backing array.
			binWriter.Write( this.memStream_.GetBuffer(), 0, (int)this.memStream_.Length );
		}


		protected override void GetFields( IO.BinaryReader binReader ) {
			base.GetFields( binReader );
			
			// Only the count is read; the record bytes are not decoded, so the buffer stays as it
			// is.
			this.size_ = Event.GetFieldInt( binReader );
		}
	}
}
