/*
 * Builds the list of logging spans, each a run of files that share one session id, from a live ECU
 * or from .raw files in a folder. Online, it stops logging and finds how many files exist. It then
 * works back from the newest file: a file's session index leads to the span's first file, the span
 * is recorded, and the search continues before it. It stops once every file is counted, on cancel,
 * or after one span when LastSpanOnly is set. Offline, files are ordered by session and session
 * index and grouped by session. Each span is added to Spans and raised through NewSpan on the
 * worker thread.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Threading;

using EldaRix.Collections;
using EldaRix.IO;
using EldaRix.VirtualECUManagement;

namespace EldaRix.Logging.Onboard
{
	/// <summary>
	/// Task for threading span loading
	/// </summary>
	public class Type3DiskLoggerSpanLoaderTask : Type3DiskLoggerTaskBase
	{
		/// <summary>
		/// The file number is parsed from the file name as hex, for example "1A.raw" gives 26. A
		/// non-hex name or an unreadable header throws here, and runoffline skips that file.
		/// </summary>
		private struct IndexedFile
		{
			public readonly uint FileNumber;
			public readonly string Path;
			public readonly uint Session;
			public readonly uint Index;

			public IndexedFile( string path )
			{
				Path = path;

				FileNumber = Convert.ToUInt32( System.IO.Path.GetFileNameWithoutExtension( path ), 16 );

				Type3LoggerFileHeader header = Type3LoggerFileHeader.FromBytes( path, FileNumber );

				Session = header.Session;
				Index = header.SessionIndex;
			}

			/// <summary>
			/// Orders files by session, then by index within the session.
			/// </summary>
			public static int Compare( IndexedFile a, IndexedFile b )
			{
                if (a.Session < b.Session)
                {
                    return -1;
                }
                else if (a.Session > b.Session)
                {
                    return 1;
                }
                else if (a.Index < b.Index)
                {
                    return -1;
                }
                else if (a.Index > b.Index)
                {
                    return 1;
                }

                return 0;
			}
		}

		public delegate void NewSpanDelegate( Type3LoggerSpan span );

		public enum Result
		{
			None,
			Indexing,
			Success,
			FailedToLoadEndOfSpan,
			InvalidHeaderEndOfSpan,
			FailedToLoadStartOfSpan,
			InvalidHeaderStartOfSpan,
			Cancelled
		}

		public event NewSpanDelegate NewSpan;

		private bool m_incsubfolders;

		public LinkedList<Type3LoggerSpan> Spans { get; protected set; }

		/// <summary>
		/// Don't go past last session - that is - last logging span
		/// </summary>
		public bool LastSpanOnly { get; set; }

		/// <summary>
		/// Set online from the logged count rounded up to whole files, and offline from the number
		/// of .raw files found.
		/// </summary>
		public uint NumberLoggedFiles { get; protected set; }
		public uint CurrentFileIndex { get; protected set; }
		public uint NumberOfFilesIndexed { get; protected set; }
		public Result CurrentResult { get; protected set; }

		private void notifyNewSpan( Type3LoggerSpan span )
		{
			if ( NewSpan != null )
			{
				NewSpan( span );
			}
		}

		public Type3DiskLoggerSpanLoaderTask( VirtualECUDevice vecu ) : base( vecu )
		{
			Spans = new LinkedList<Type3LoggerSpan>();

			LastSpanOnly = false;
		}

		public Type3DiskLoggerSpanLoaderTask( ECUSystem ecu ) : base( ecu )
		{
			Spans = new LinkedList<Type3LoggerSpan>();

			LastSpanOnly = false;
		}

		public Type3DiskLoggerSpanLoaderTask( string inputfolder, bool incsubfolders ) : base( inputfolder )
		{
			Spans = new LinkedList<Type3LoggerSpan>();

			LastSpanOnly = false;

			m_incsubfolders = incsubfolders;
		}

		/// <summary>
		/// Makes up to three attempts, sleeping 100 ms after each failure, including the last one,
		/// and returns the last result. The first three bytes are cleared before each attempt.
		/// </summary>
		protected SystemResult readECUfileheader( uint nfile, byte[] headerbytes )
		{
			int tries = 0;
			SystemResult result = SystemResult.NoSupport;

			do
			{
				headerbytes[0] = 0;
				headerbytes[1] = 0;
				headerbytes[2] = 0;

				result = ECU.ReadDiskLoggerFileHeader( nfile, headerbytes );

				if ( result == SystemResult.Success )
				{
					return result;
				}

				tries++;

				Thread.Sleep( 100 );

			}
			while ( tries < 3 );

			return result;
		}

		protected override void runonline()
		{
			// When CurrentResult is already Indexing, the reset is skipped and indexing continues
			// from CurrentFileIndex, keeping the existing Spans.
			if ( this.CurrentResult != Result.Indexing )
			{
				this.Spans = new LinkedList<Type3LoggerSpan>();

				ECU.StopLogging();

				uint nextevent;

				byte nfileindex;

				uint nlogged;

				SystemResult result = ECU.GetLoggingSystemStatus( out nfileindex, out nlogged, out nextevent );

				if ( result != SystemResult.Success )
				{
					notifynewmessage( String.Format( "Failed to get current logger system status {0}", result.ToString() ));
					this.notifyloadcomplete();
					return;
				}

				// Rounds up to whole files of 128: nlogged 300 gives 2, then 3.
				this.NumberLoggedFiles = ( nlogged / 128 );

				if (( NumberLoggedFiles * 128 ) < nlogged )
				{
					NumberLoggedFiles += 1;
				}

				this.NumberOfFilesIndexed = 0;
				// Indexing starts at the newest file and moves toward file 0.
				this.CurrentFileIndex = ( NumberLoggedFiles > 0 ? NumberLoggedFiles - 1 : 0 );
				this.CurrentResult = Result.Indexing;
			}

			this.notifyprogress( this.CurrentFileIndex, NumberLoggedFiles, 0 );

			do
			{
				// get session head
				uint nheadersession = this.CurrentFileIndex;
				byte[] headerbytes = new byte[17];

				SystemResult result = this.readECUfileheader( this.CurrentFileIndex, headerbytes );

				if ( result != SystemResult.Success )
				{
					notifynewmessage( String.Format( "Failed to load end file {0}", result.ToString() ));
					this.CurrentResult = Result.FailedToLoadEndOfSpan;
					this.notifyloadcomplete();
					return;
				}

				Type3LoggerFileHeader sessionheader = Type3LoggerFileHeader.FromBytes( headerbytes, this.CurrentFileIndex );

				// An unreadable header moves the search back one file; at file 0 the run ends with
				// InvalidHeaderEndOfSpan.
				if ( sessionheader == null )
				{
					if ( this.CurrentFileIndex > 0 )
					{
						this.CurrentFileIndex--;
					}
					else
					{
						this.CurrentResult = Result.InvalidHeaderEndOfSpan;
						notifyloadcomplete();
						return;
					}
				}
				else
				{
					int sessionindex = (int)sessionheader.SessionIndex;

					// The span's first file should lie SessionIndex files before the head, for
					// example head 10 with index 3 gives 7.
					uint nloadindex = nheadersession - (uint)sessionindex;

					Type3LoggerFileHeader loadheader = null;

					do
					{
						headerbytes = new byte[17];

						result = this.readECUfileheader( nloadindex, headerbytes );

						if ( result != SystemResult.Success )
						{
							notifynewmessage( String.Format( "Failed to load start file {0}", result.ToString() ));
							this.CurrentResult = Result.FailedToLoadStartOfSpan;
							this.notifyloadcomplete();
							return;
						}

						loadheader = Type3LoggerFileHeader.FromBytes( headerbytes, nloadindex );

						if ( loadheader == null )
						{
							this.CurrentResult = Result.InvalidHeaderStartOfSpan;
							notifyloadcomplete();
							return;
						}

						// If that file belongs to another session, the start moves forward one
						// file and the span shrinks by one until the sessions match.
						if ( loadheader.Session != sessionheader.Session && sessionindex > 0 )
						{
							// if loading sequence number 0
							// then = index 0
							// else go back index ptr file until match found
							nloadindex++;
							sessionindex--;
						}

					} while ( loadheader.Session != sessionheader.Session );;

					// The count sessionindex+1 counts the files from the found start to the head,
					// inclusive.
					Type3LoggerSpan span = new Type3LoggerSpan( nloadindex, // found file number
																nheadersession, //head file number
																(uint)(sessionindex+1), //number in span
																loadheader.Session, //found session id.
						loadheader.Revision, loadheader.StartEvent, loadheader.StartEventText, loadheader.StartDateTime, sessionheader.StartDateTime );

					addNewSpan( span );

					// value underflows when span[0]is missing/corrupt

					this.CurrentFileIndex = nloadindex-1;

					if ( this.CurrentFileIndex > nheadersession ) //underflowed?
					{
						// After wrapping below file 0, the search continues from the highest file
						// number.
						this.CurrentFileIndex = NumberLoggedFiles - 1;
					}

					this.NumberOfFilesIndexed += (uint)(sessionindex + 1);

					this.notifyprogress( this.CurrentFileIndex, NumberLoggedFiles, this.NumberOfFilesIndexed );

					if ( this.LastSpanOnly == true )
					{
						break;
					}
				}
			}
			while ( this.NumberOfFilesIndexed < this.NumberLoggedFiles && this.m_cancel == false );

			CurrentResult = ( ( m_cancel == false ) ? Result.Success : Result.Cancelled );

			this.notifyloadcomplete();
		}

		private void addNewSpan( Type3LoggerSpan span )
		{
			Spans.AddLast( span );
			notifyNewSpan( span );
		}

		protected override void runoffline()
		{
			// Only *.raw files are read, including subfolders when requested.
			string[] files = Directory.GetFiles( m_inputfolder, "*.raw", ( m_incsubfolders == true ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly ));

			this.NumberLoggedFiles = (uint)files.Length;
			this.NumberOfFilesIndexed = 0;

			// Files are keyed by file number and kept in session order through
			// IndexedFile.Compare, so consecutive nodes of one session form a span.
			SortedKeyedList<uint, IndexedFile> filequeue = new SortedKeyedList<uint,IndexedFile>(
				x => x.FileNumber,
				IndexedFile.Compare );

			foreach ( string path in files )
			{
				try
				{
					filequeue.Add( new IndexedFile( path ));
				}
				catch
				{
				}
			}

			// Without any readable file, the run completes without adding spans.
			if ( filequeue.Count == 0 )
			{
				CurrentResult = ( ( m_cancel == false ) ? Result.Success : Result.Cancelled );
				this.notifyloadcomplete();
				return;
			}

			Spans = new LinkedList<Type3LoggerSpan>();

			CurrentResult = Result.Indexing;

			notifyprogress( 0, NumberLoggedFiles, 0 );

			LinkedListNode<IndexedFile> node = filequeue.First;
			while ( node != null )
			{
				// consume all files matching session id.
				uint count = 0;

				LinkedListNode<IndexedFile> first = node;
				LinkedListNode<IndexedFile> last = null;

				uint currentsession = node.Value.Session;
				// Consumes the run of files sharing the current session; the loop leaves node on
				// the first file of the next session, or null.
				for ( ; node != null; node = node.Next )
				{
					if ( node.Value.Session != currentsession )
					{
						break;
					}

					count++;

					last = node;
				}

				// The start time comes from the first file's header and the end time from the last
				// file's header.
				Type3LoggerFileHeader firstheader = Type3LoggerFileHeader.FromBytes( first.Value.Path, first.Value.FileNumber );

				Type3LoggerFileHeader lastheader = Type3LoggerFileHeader.FromBytes( last.Value.Path, last.Value.FileNumber );

				Type3LoggerSpan span = new Type3LoggerSpan( first.Value.FileNumber,
					last.Value.FileNumber,
					count,
					currentsession,
					firstheader.Revision,
					firstheader.StartEvent,
					firstheader.StartEventText,
					firstheader.StartDateTime, // may not always be corresponding session id....
					lastheader.StartDateTime );

				addNewSpan ( span );

				this.NumberOfFilesIndexed += count;

				// Unlike the online call, this one passes the indexed count first and the total
				// third.
				notifyprogress( this.NumberOfFilesIndexed, 0, NumberLoggedFiles );
			}
			
			CurrentResult = ( ( m_cancel == false ) ? Result.Success : Result.Cancelled );

			this.notifyloadcomplete();
		}
	}
}
