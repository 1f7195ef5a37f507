/*
 * Loads, saves and rounds item-class matrices. boItemMatrixIE fetches a doaItemMatrix through the
 * base record cache by encoded ID and wraps it in a boaItemMatrixIE, which holds the class record
 * plus a bocItemMatrixIE of component items. The wrapper calls back into this owner to reload
 * (Resync) or save (Update). Each child row reaches RoundValue and ContextTools through that same
 * parent chain.
 */
using MELDADEX.Fashion.DB;
using MELDADEX.Fashion.Common;
using MELDADEX.RMS.Common;
using MELDADEX.RMS.DB;

using MELDADEX.APP.BO;
using MELDADEX.APP.Common;
using MELDADEX.RMS.BO;
using System;

namespace MELDADEX.Fashion.BO
{
    public class boItemMatrixIE : boBaseRecord<boaItemMatrixIE, dorItemClass, aoItemMatrix>
    {
        #region Constants

        /// <summary>
        /// Every GetRecord and UpdateCore call here passes this cache key, so reads and updates
        /// address the same cached entry.
        /// </summary>
        private const string CACHE_ITEMMATRIXIE = "I";

        #endregion

        #region Parts ------------------------------------------------------------

        public readonly ContextHelper ContextTools;

        #endregion

        #region Delegates --------------------------------------------------------

        /// <summary>
        /// Consulted only by RoundValue, and only when RoundingMethod is FC_ROUND_RHK.
        /// </summary>
        public PriceRoundHandler PriceRound;

        #endregion 

        #region Variables --------------------------------------------------------

        private rrFormulaRounding _roundingMethod;

        #endregion

        #region Properties -------------------------------------------------------

        public rrFormulaRounding RoundingMethod
        {
            get { return _roundingMethod; }
            set { _roundingMethod = value; }
        }

        #endregion

        #region Construction -----------------------------------------------------

        public boItemMatrixIE(IBusinessContext ctx)
            : base(ctx)
        {
            this.ContextTools = new ContextHelper(Context);
        }

        #endregion

        #region Methods ----------------------------------------------------------

        public boaItemMatrixIE Get(int ID)
        {
            // Returns null instead of throwing when the record or its REC is missing, so callers
            // must check the result.
            doaItemMatrix doa = (doaItemMatrix)GetRecord(ParamEncoder.EncodeKey(ID), CACHE_ITEMMATRIXIE);
            if (doa == null || doa.REC == null)
                return null;

            return new boaItemMatrixIE(this, doa);
        }

        internal bool SyncMatrix(boaItemMatrixIE matrix)
        {
            doaItemMatrix doa = (doaItemMatrix)GetRecord(ParamEncoder.EncodeKey(matrix.ID), CACHE_ITEMMATRIXIE);
            if (doa == null || doa.REC == null)
                return false;

            // Reloads into the existing wrapper instead of creating a new one, which rebuilds its
            // item collection from the fetched record.
            matrix.LoadRecord(doa);
            return true;
        }

        internal void UpdateMatrix(boaItemMatrixIE item, int hqmode)
        {
            // hqmode, not the matrix ID, is encoded as the key parameter of the update.
            UpdateCore(item, ParamEncoder.EncodeKey(hqmode), CACHE_ITEMMATRIXIE);
        }

        /// <summary>
        /// Example with value 12.345 and decimals 2: times is 100. FC_ROUND_UP gives
        /// Ceiling(1234.5)/100 = 12.35 and FC_ROUND_DOWN gives 12.34. The default Math.Round rounds
        /// the midpoint to even, also 12.34. With FC_ROUND_RHK and a PriceRound delegate attached,
        /// decimals is ignored and the delegate decides.
        /// </summary>
        internal decimal RoundValue(decimal value, byte decimals)
        {
            if (RoundingMethod == rrFormulaRounding.FC_ROUND_RHK && PriceRound != null)
                return PriceRound(value);

            decimal times = (decimal)Math.Pow(10, decimals);
            switch (RoundingMethod)
            {
                case rrFormulaRounding.FC_ROUND_UP:
                    return Math.Ceiling(value * times) / times;

                case rrFormulaRounding.FC_ROUND_DOWN:
                    return Math.Floor(value * times) / times;

                default:
                    return Math.Round(value, decimals);
            }
        }

        #endregion 
    }

    public class boaItemMatrixIE : borBase<dorItemClass>
    {
        #region Variables --------------------------------------------------------

        private boItemMatrixIE _parent;

        private bocItemMatrixIE _items;

        #endregion

        #region Construction -----------------------------------------------------

        internal boaItemMatrixIE(boItemMatrixIE parent, doaItemMatrix doa)
        {
            if (parent == null)
                throw new ArgumentNullException("parent");

            // A record without REC is rejected, since RecordInit and the item collection both read
            // from the record.
            if (doa == null || doa.REC == null)
                throw new ArgumentNullException("record");

            _parent = parent;
            LoadRecord(doa);
        }

        internal void LoadRecord(doaItemMatrix doa)
        {
            RecordInit(doa.REC);
            // Replaces any previous item collection, so reloading discards unsaved item edits.
            _items = new bocItemMatrixIE(this, doa.Component, doa.Item);
        }

        protected override void ObjectSynch(object dat, string key)
        {
            doaItemMatrix doa = ConvertExt.ObjectToClass<doaItemMatrix>(dat);
            RecordInit(doa.REC);
            // Unlike LoadRecord, this keeps the existing collection and syncs its rows by ID.
            _items.SyncItems(doa.Item);
        }

        protected override object ObjectExtract(string key)
        {
            doaItemMatrix doa = new doaItemMatrix(RecordPack());
            doa.Item = _items.PackItems();

            return doa;
        }

        #endregion

        #region Properties -------------------------------------------------------

        /// <summary>
        /// Only item changes count here; the class record itself is not compared.
        /// </summary>
        public override bool HasChanges()
        {
            return _items.HasChanges();
        }

        public boItemMatrixIE Parent
        {
            get { return _parent; }
        }
        public bocItemMatrixIE Items
        {
            get { return _items; }
        }

        public override int ID
        {
            get { return REC.ID; }
        }

        public string ItemLookupCode
        {
            get { return REC.ItemLookupCode; }
        }

        public string Description
        {
            get { return REC.Description; }
        }

        public MELDADEX.APP.Core.Shared.Contracts.ItemClassType ClassType
        {
            get { return REC.ClassType; }
        }

        public byte Dimensions
        {
            get { return REC.Dimensions; }
        }

        public string Title1
        {
            get { return REC.Title1; }
        }

        public string Title2
        {
            get { return REC.Title2; }
        }

        public string Title3
        {
            get { return REC.Title3; }
        }

        #endregion

        #region Methods ----------------------------------------------------------

        /// <summary>
        /// True when at least one changed item ends up with a change flag set.
        /// </summary>
        public bool PrepareHQWksh()
        {
            return _items.PrepareHQWksh();
        }

        #endregion

        #region Methods ----------------------------------------------------------

        public void Update(int hqmode)
        {
            _parent.UpdateMatrix(this, hqmode);
        }

        public bool Resync()
        {
            return _parent.SyncMatrix(this);
        }

        #endregion
    }
}
