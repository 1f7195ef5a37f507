namespace MELDADEX.Fashion.BO
{
    using APP = MELDADEX.APP.BO;
    using RMS = MELDADEX.RMS.BO;

    /// <summary>
    /// This class is not part of business logic.
    /// It is created to facilitate context operation
    /// from front-end or other project that is not 
    /// a part of this solution
    /// </summary>
    public class ContextHelper : APP.bcoBase
    {
        #region Part ------------------------------------------------

        private RMS.ContextHelper _rms;

        #endregion Part ---------------------------------------------

        /// <summary>
        /// Wraps an RMS helper over the same context, so front ends reach RMS operations through
        /// this module.
        /// </summary>
        public ContextHelper(APP.IBusinessContext ctx)
            : base(ctx)
        {
            _rms = new RMS.ContextHelper(Context);
        }

        /// <summary>
        /// Rows use this helper as their context helper.
        /// </summary>
        public RMS.ContextHelper Core
        {
            get { return _rms; }
        }
    }
}
