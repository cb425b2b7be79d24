using CWGenericBase;
using CWBaseDefinitions;




namespace SELBERO.DTM.Communication
{
    [System.Runtime.InteropServices.ComVisibleAttribute(false)]
    /// <summary>
    /// V100
    /// </summary>
    public abstract class ConnectValidator : General.BaseClass, CWGenericBase.ITransactionCallback
    {
        #region Members
        public delegate void DelegateValidateFinished(ConnectValidator validator, bool success);
        public event DelegateValidateFinished ValidateFinished;
        private CWBaseDTM m_Dtm;
        #endregion

        #region Construction / Initialization / Termination

        /// <summary>
        /// Default Constructor
        /// </summary>
        /// <param name="dtm">Can't be null</param>
        public ConnectValidator(CWBaseDTM dtm)
            : base(dtm.Tracer)
        {
            // The constructor reads dtm.Tracer before this line, so a null dtm throws there.
            m_Dtm = dtm;
        }


        /// <summary>
        /// Resources are freed. Classes that override this method must call the base class method in thier own dispose method.
        /// </summary>
        /// <returns>true for success. Child classes must not dispose member that are referenced in the general base
        /// class implementation if the method returns true.</returns>
        /// <seealso cref="BaseClass.Dispose"/>
        protected override bool Dispose(bool disposing)
        {
            // Both branches end with success set to true, so m_Dtm is always cleared and Dtm
            // returns null after disposal.
            bool success = false;
            if (disposing)
            {
                try
                {
                    success = true;
                }
                catch
                {
                }
            }
            else
            {
                success = true;
            }

            if (success)
            {
                m_Dtm = null;
            }

            return success;
        }

        /// <summary>
        /// Subscribers run synchronously on the caller's thread, with this validator as the sender.
        /// </summary>
        protected virtual void OnValidateFinished(bool success)
        {
            if (this.ValidateFinished != null)
            {
                this.ValidateFinished(this, success);
            }
        }

        protected CWBaseDTM Dtm
        {
            get
            {
                return m_Dtm;
            }
        }



        #endregion

        #region Public Methods

        /// <summary>
        /// Subclasses build the transactions that check the connection. They report the result
        /// through OnValidateFinished.
        /// </summary>
        public abstract TransactionQueue GetValidationTransactions();

        #endregion

        #region Transaction Related Callback methods

        /// <summary>
        /// The ITransactionCallback members are left for subclasses to implement.
        /// </summary>
        public abstract void OnTransactionBlockStateChange(TransactionBlock TBlock, TBLOCK_STATE blockState);
        public abstract void OnTransactionResponse(BaseTransactionInfo TInfo);


        #endregion

    }
}
