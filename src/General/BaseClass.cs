/*
 * Routes both explicit disposal and finalization into one abstract Dispose(bool), and adds a base
 * class that holds a tracer for derived types.
 */
using System;
using System.Data.SqlClient;


using CWGenericBase;


namespace SELBERO.DTM.General
{
	#region "Disposable"

	[System.Runtime.InteropServices.ComVisible(false)]
	public abstract class DisposableBaseClass : IDisposable
	{
		private bool m_Disposed;
		private bool m_Disposing;

		/// <summary>
		/// Returning true from the explicit call stops the finalizer from running later; returning
		/// false leaves it registered.
		/// </summary>
		protected abstract bool Dispose(bool disposing);

		~DisposableBaseClass()
		{
			Dispose(false);
		}

		public void Dispose()
		{
			if (!m_Disposed)
			{
				m_Disposing = true;
				if (Dispose(true))
					GC.SuppressFinalize(this);

				// Set only after the override returns, so if it throws, a later Dispose call runs
				// it again.
				m_Disposed = true;
			}
		}

		public bool IsDisposed
		{
			get { return m_Disposed; }
		}

		public bool IsDisposing
		{
			get { return m_Disposing; }
		}
	}

	#endregion

	[System.Runtime.InteropServices.ComVisible(false)]
	public abstract class BaseClass:DisposableBaseClass
	{
		#region "Private members"
		private CWTracer m_Tracer;
		#endregion	

		#region "Constructor"
		public BaseClass(CWTracer tracer)
		{
			m_Tracer = tracer;
		}	
		#endregion		

		#region "Properties"
		protected CWTracer Tracer
		{
			get { return m_Tracer; }
		}	
		#endregion
	}
}
