/*
 * Writes logger session data out as CSV, one row per sample. BeginWrite opens the file and maps
 * each logged channel (address, segment and mode) to a run of columns, one per template user item
 * that survives the profile filter. It then writes the metadata and column headers. SetChannelData
 * decodes raw values into the current row's cells, and WriteRow writes timestamp, address and
 * those cells. WriteRow and WriteEvent both count rows and, at the configured limit, continue in a
 * new "-Part N" file with fresh headers. BeginWrite must run first because it builds m_mapping and
 * m_columns.
 */
using System;
using System.IO;
using System.Text;
using System.Globalization;
using System.Collections.Generic;

using EldaRix.IO;
using EldaRix.EC3;
using EldaRix.EC3.Data;
using EldaRix.Profiles;
using EldaRix.VirtualECUManagement;

namespace EldaRix.Logging.Onboard
{
	public class Type3CSVReportGenerator
	{
		/// <summary>
		/// Links one channel key to its columns: Start is the channel's first index in m_columns,
		/// and each user item fills the next column in list order.
		/// </summary>
		protected class ColumnSpan
		{
			public int Start { get; protected set; }
			public LinkedList<UserItem> UserItems { get; protected set; }

			public ColumnSpan( int start, LinkedList<Ec3UserItem> useritemdefs )
			{
				Start = start;

				// Each definition is wrapped in its own UserItem, so decoded values set through
				// one span do not touch another span.
				UserItems = new LinkedList<UserItem>();

				LinkedListNode<Ec3UserItem> node = useritemdefs.First;
				while ( node != null )
				{
					UserItems.AddLast( new UserItem( node.Value ) );
					node = node.Next;
				}
			}

			/// <summary>
			/// Appends only the first user item of the other span; a null or empty span leaves this
			/// one unchanged.
			/// </summary>
			public void Merge( ColumnSpan other )
			{
				if ( other == null )
				{
					return;
				}

				if ( other.UserItems.Count == 0 )
				{
					return;
				}

				UserItems.AddLast( other.UserItems.First.Value );
			}
		}

		/// <summary>
		/// Cells of the row being built; SetChannelData fills them, and WriteRow writes them and,
		/// unless FillIntermediate is set, clears them.
		/// </summary>
		protected string[] m_columns;
		protected StreamWriter m_writer;
		/// <summary>
		/// Lines written to the current file, including the four header lines that writeheaders
		/// counts.
		/// </summary>
		protected int m_rowcount;
		/// <summary>
		/// Number of continuation files opened so far; the part number in the file name is this
		/// plus one.
		/// </summary>
		protected int m_filecount;
		protected Type3LoggerFileHeader m_sessionheader;
		protected Ec3Document m_template;
		protected int m_rowlimit;

		/// <summary>
		/// Keys pack address in bits 0-15, segment from bit 16 and mode from bit 24, matching
		/// SetChannelData.
		/// </summary>
		protected Dictionary<uint, ColumnSpan> m_mapping;
		/// <summary>
		/// Item titles, each preceded by a comma so they follow the time and address headings.
		/// </summary>
		protected string m_columnheader;

		public Type3LoggerReportSettings Settings { get; protected set; }
		public UserProfile Profile { get; protected set; }
		public string BasePathname { get; protected set; }
		public string BaseFolder
		{
			get
			{
				return Path.GetDirectoryName( BasePathname );
			}
		}
		public string BaseFilenameNoExt
		{
			get
			{
				return Path.GetFileNameWithoutExtension( BasePathname );
			}
		}
		public string SerialNumber { get; set; }

		public bool IsWriting
		{
			get
			{
            		if (m_writer == null)
			    {
			        return false;
			    }

				return true;
			}
		}

		public Type3CSVReportGenerator( Type3LoggerReportSettings settings, UserProfile profile, string basepathname )
		{
			if (settings == null)
			{
				throw new ArgumentNullException("Must supply settings.");
			}

			if ( String.IsNullOrEmpty( basepathname ))
            {
                throw new ArgumentNullException("Must supply a valid base path.");
            }

            Settings = settings;
			Profile = profile;
			BasePathname = basepathname;

			m_mapping = new Dictionary<uint, ColumnSpan>();

			// Million allows 1048000 lines per file and Legacy65K 65500; any other setting uses
			// int.MaxValue, so the file never splits.
			switch ( settings.RowLimit )
			{
				case Type3LoggerReportRowLimit.Million:
					{
						m_rowlimit = 1048000;
						break;
					}
				case Type3LoggerReportRowLimit.Legacy65K:
					{
						m_rowlimit = 65500;
						break;
					}
				default:
					{
						m_rowlimit = int.MaxValue;
						break;
					}
			}
		}

		/// <summary>
		/// Returns null for None or an unlisted type; writeheaders checks for None before writing
		/// this text.
		/// </summary>
		protected string gettimeheadertext()
		{
		    switch (Settings.DateTimeType)
		    {
		        case Type3LoggerDateTimeReportType.ISODateTimeString:
		        case Type3LoggerDateTimeReportType.ISODateTimeFormat:
		            return "Date-Time";
		        case Type3LoggerDateTimeReportType.TimeOffset:
		            return "Time Offset";
		        case Type3LoggerDateTimeReportType.SecondOffset:
		            return "Seconds";
		    }

			return null;
		}

		/// <summary>
		/// Filters a list of user item defintions by permissions.
		/// </summary>
		/// <param name="list"></param>
		protected void filteruseritemlist( LinkedList<Ec3UserItem> list )
		{
			// With no profile, no items are removed.
			if ( Profile == null )
			{
				return;
			}

			LinkedListNode<Ec3UserItem> node = list.First;
			while ( node != null )
			{
				// Next is read before Remove, because a removed node no longer links to the rest
				// of the list.
				LinkedListNode<Ec3UserItem> next = node.Next;

				if ( Profile.IsUserItemDenied( node.Value.Key ))
				{
					list.Remove( node );
				}

				node = next;
			}
		}

		/// <summary>
		/// Writes a single metadata line of label/value pairs separated by empty cells, then a
		/// blank line, the column heading line and another blank line.
		/// </summary>
		protected void writeheaders()
		{
			StringBuilder sb = new StringBuilder();

			if ( !String.IsNullOrEmpty( SerialNumber ))
			{
				sb.Append( "Serial#," + SerialNumber + ",," );
			}

			if ( m_sessionheader.ECUSoftware != null )
			{
				sb.Append( "ECU Software," + m_sessionheader.ECUSoftware + ",," );
			}

			sb.Append( "Template," + Path.GetFileName( m_template.Pathname ) + ",," );

			if ( Settings.DateTimeType == Type3LoggerDateTimeReportType.SecondOffset ||
				Settings.DateTimeType == Type3LoggerDateTimeReportType.TimeOffset )
			{
				// In the offset modes only the start time of day is shown, because the rows give
				// offsets from it.
				sb.Append( "Start Time Offset hh:mm," + m_sessionheader.StartDateTime.ToShortTimeString() + ",," );
			}
			else
			{
				sb.Append( "Start Date/Time," + m_sessionheader.StartDateTime.ToString() + ",," );
			}

			sb.Append( "Start Event," + m_sessionheader.StartEvent + ",," );
			sb.Append( "Session," + m_sessionheader.Session + ",," );
			sb.Append( "Revision," + m_sessionheader.Revision + ",," );
			sb.Append( "Generated," + DateTime.Now.ToString() + ",," );
			sb.Append( "Start File," + m_sessionheader.FileNumber );

			m_writer.WriteLine( sb.ToString() );

			m_writer.WriteLine();

            // The time and address headings match the cells WriteRow writes, and the address
            // heading gets a leading comma only when a time column exists.
            if (Settings.DateTimeType != Type3LoggerDateTimeReportType.None)
                m_writer.Write(gettimeheadertext());

            if (Settings.AddressType != Type3LoggerAddressReportType.None)
            {
                if (Settings.DateTimeType != Type3LoggerDateTimeReportType.None)
                    m_writer.Write( ',' );

                m_writer.Write( "Address" );
            }

			m_writer.WriteLine( m_columnheader );

			m_writer.WriteLine();

			// The four lines written above count toward the row limit.
			m_rowcount = 4;
		}

		/// <summary>
		/// Returns false if either argument is null or the file cannot be created. An already open
		/// writer is reused, and the column mapping is rebuilt on every call.
		/// </summary>
		public bool BeginWrite( Type3LoggerFileHeader sessionheader, Ec3Document template )
		{
			if ( sessionheader == null || template == null )
			{
				return false;
			}

			m_sessionheader = sessionheader;
			m_template = template;

			if ( m_writer == null )
			{
				try
				{
					// File.CreateText overwrites any existing file at this path.
					m_writer = File.CreateText( BasePathname );
				}
				catch
				{
					return false;
				}
			}

			int columncount = 0;

			// create column definitions.

			LinkedListNode<Type3LoggerChannel> channelnode = sessionheader.Channels.First;

			StringBuilder sb = new StringBuilder();

			m_mapping = new Dictionary<uint, ColumnSpan>();

			while ( channelnode != null )
			{
				LinkedList<Ec3UserItem> useritemdefs = template.UserInterface.GetAllRealUserItemsAtAddress( DataClass.RAM, channelnode.Value.Segment, channelnode.Value.Address );
				filteruseritemlist( useritemdefs );

				// Example: address 0x1234, segment 2 and mode value 1 give key 0x01021234.
				uint key = channelnode.Value.Address + ((uint)channelnode.Value.Segment << 16) + ((uint)channelnode.Value.Mode << 24);

				// A channel whose key is already mapped adds no columns, so logging the same
				// channel twice still yields one set of columns.
				if ( m_mapping.ContainsKey( key ) == false  )
				{
					ColumnSpan span = new ColumnSpan( columncount, useritemdefs );

					m_mapping.Add( key, span );

					// Example: if the first channel has three items, its span starts at 0 and the
					// next span starts at 3.
					columncount += useritemdefs.Count;

					LinkedListNode<Ec3UserItem> node = useritemdefs.First;
					while ( node != null )
					{
						sb.Append( "," );
						sb.Append( node.Value.Identity.Title );

						// The suffix tells apart columns for the same item logged as maximum,
						// minimum or mean.
						switch ( channelnode.Value.Mode )
						{
							case Type3LoggerChannelMode.MaxSeen: sb.Append( " (MAX)" ); break;
							case Type3LoggerChannelMode.MinSeen: sb.Append( " (MIN)" ); break;
							case Type3LoggerChannelMode.Mean: sb.Append( " (AVG)" ); break;
						}

						node = node.Next;
					}
				}

				channelnode = channelnode.Next;
			}

			m_columnheader = sb.ToString();

			// Cells start as null, so channels without data write empty cells.
			m_columns = new string[columncount];

			writeheaders();

			return true;
		}

		/// <summary>
		/// Once the count reaches the limit, the current file is closed and a sibling file is
		/// opened. The first continuation is "-Part 2" because m_filecount is already 1, so log.csv
		/// continues in "log-Part 2.csv", and headers are repeated.
		/// </summary>
		protected void handlerowlimit()
		{
			if ( m_rowcount >= m_rowlimit )
			{
				m_writer.Close();

				m_filecount++;
				m_rowcount = 0;

				string path = Path.GetDirectoryName( BasePathname );
				string name = Path.GetFileNameWithoutExtension( BasePathname );
				string ext = Path.GetExtension( BasePathname );

				string suffix = String.Format( "{0}-Part {1}{2}", name, ( m_filecount + 1 ).ToString(), ext );

				string combinedpath = Path.Combine( path, suffix );

				m_writer = File.CreateText( combinedpath );

				writeheaders();
			}
		}

		public void WriteEvent( string evt, bool error )
		{
			if ( m_writer == null )
			{
				return;
			}

			// Error events are written only in debug mode; other events always are.
			if ( error == true && Settings.IsDebugMode == false )
			{
				return;
			}

			m_writer.WriteLine( evt );

			m_rowcount++;

			handlerowlimit( );
		}

		/// <summary>
		/// Unknown keys are ignored. For a mapped key, every item in the span decodes the same raw
		/// value into its own column.
		/// </summary>
		public void SetChannelData( ushort segment, ushort address, long data, Type3LoggerChannelMode mode )
		{
			uint key = address + ( (uint)segment << 16 ) + ( (uint)mode << 24 );

            if (m_mapping.ContainsKey ( key ))
			{
				ColumnSpan span = m_mapping[key];

				LinkedListNode<UserItem> node = span.UserItems.First;

				int index = 0;
				while ( node != null )
				{
					// The cast to ulong keeps the bit pattern, so a negative value arrives as a
					// large unsigned number.
					node.Value.RawDecimalValue = (ulong)data;

					if (Settings.ShowAsRaw == false )
					{
						// Scaled or text-based items are shown as text, other items as a decimal
						// number; ShowAsRaw always uses the decimal number.
						if (node.Value.HasScaling == true || node.Value.IsTextBased == true)
						{
							m_columns[span.Start + index] = node.Value.Text;
						}
						else
						{
							m_columns[span.Start + index] = node.Value.DecimalValue.ToString();
						}
					}
					else
					{
						m_columns[span.Start + index] = node.Value.DecimalValue.ToString();
					}

					node = node.Next;
					index++;
				}
			}
		}

		public void WriteRow( DateTime datetime, ulong address )
		{
			if ( m_writer == null )
			{
				return;
			}

			switch (Settings.DateTimeType)
			{
				case Type3LoggerDateTimeReportType.ISODateTimeString:
					{
						m_writer.Write( datetime.ToString( "yyyy-MM-dd_HH:mm:ss.fff" ));
						break;
					}
				case Type3LoggerDateTimeReportType.ISODateTimeFormat:
					{
						m_writer.Write( datetime.ToString( "yyyy-MM-dd HH:mm:ss.fff" ));
						break;
					}
				case Type3LoggerDateTimeReportType.SecondOffset:
					{
						// Seconds since the session start, written with the invariant culture so
						// the decimal point is always '.' and never a comma that would split the
						// cell.
						TimeSpan total = datetime - m_sessionheader.StartDateTime;
						m_writer.Write(total.TotalSeconds.ToString(CultureInfo.InvariantCulture));
						break;
					}
				case Type3LoggerDateTimeReportType.TimeOffset:
					{
                        // Shows the time of day, with 24 hours added for each calendar day since
                        // the start date. Example: start on day one, row at 01:30:05.250 on day
                        // two gives "25h : 30m : 05.250s".
                        int hour = datetime.Hour;
                        TimeSpan total = datetime - m_sessionheader.StartDateTime;
                        int days = (datetime.Date - m_sessionheader.StartDateTime.Date).Days;
                        hour += days * 24;

                        m_writer.Write(String.Format("{0}h : {1:D02}m : {2:D02}.{3:D03}s", hour, datetime.Minute, datetime.Second, datetime.Millisecond));
                        break;
					}
			}

			if ( Settings.AddressType != Type3LoggerAddressReportType.None )
			{
				if ( Settings.DateTimeType != Type3LoggerDateTimeReportType.None )
					m_writer.Write( ',' );

				switch ( Settings.AddressType )
				{
					case Type3LoggerAddressReportType.OffsetOnly:
						{
							// Example: address 0x12345678 gives 0x5678 here and 0x000012345678
							// with FileAndOffset.
							m_writer.Write( String.Format( "0x{0:X04}", address & 0xFFFF ) );
						}
						break;
					case Type3LoggerAddressReportType.FileAndOffset:
						{
							m_writer.Write( String.Format( "0x{0:X012}", address ));
						}
						break;
				}
			}

			// Each cell is preceded by a comma, matching the layout of m_columnheader.
			for ( int i = 0; i < m_columns.Length; i++ )
			{
				m_writer.Write( ',' );
				m_writer.Write( m_columns[i] );

				// With FillIntermediate, channels not updated since the last row repeat their
				// previous value; otherwise their cells are empty.
				if ( Settings.FillIntermediate == false )
				{
					m_columns[i] = null;
				}
			}

			m_writer.WriteLine();

			m_rowcount++;

			handlerowlimit();
		}

		public void Flush( )
		{
			if ( m_writer != null )
			{
				m_writer.Flush( );
			}
		}

		/// <summary>
		/// After this, IsWriting is false and a later BeginWrite creates the base file again.
		/// </summary>
		public void EndWriting()
		{
			if ( m_writer != null )
			{
				m_writer.WriteLine();
				m_writer.WriteLine();

				m_writer.BaseStream.Flush();

				m_writer.Close();
			}
			m_writer = null;
		}
	}
}
