/*
 * Represents one item row of a matrix. It wraps a dorItem with its class component, exposes the
 * component's detail values and orders rows by them. Rounding and the context helper come from the
 * owning boItemMatrixIE through the collection and the matrix. Rows can be edited by property
 * name, either with a value or with a formula applied to another property. ApplyChangeFlags
 * compares the record with its previous copy to set change parameters.
 */
using MELDADEX.Fashion.Common;
using MELDADEX.Fashion.DB;
using MELDADEX.APP.Common;
using MELDADEX.APP.DB;
using MELDADEX.RMS.BO;
using MELDADEX.RMS.DB;
using System;
using System.Reflection;
using APP = MELDADEX.APP.BO;

namespace MELDADEX.Fashion.BO
{
    public class borItemMatrixIE : borItemEditBase, IComparable<borItemMatrixIE>
    {
        #region Variables --------------------------------------------------------

        private bocItemMatrixIE _parent;

        private dorItemClassComponentBase _component;

        #endregion

        #region Begin Constructors -----------------------------------------------

        internal borItemMatrixIE(bocItemMatrixIE parent, dorItem dor, dorItemClassComponentBase component)
        {
            if (parent == null)
                throw new ArgumentNullException("parent");

            if (dor == null || component == null)
                throw new ArgumentNullException("record");

            _parent = parent;
            _component = component;

            // Init after assigning the Parent Context
            RecordInit(dor);
        }

        #endregion End Constructors ----------------------------------------------

        #region Properties

        protected override MELDADEX.RMS.BO.ContextHelper CH
        {
            // Walks from the collection to its matrix and then to the matrix's owner, so the
            // parent must be assigned before this is read.
            get { return _parent.Matrix.Parent.ContextTools.Core; }
        }

        protected override decimal RoundAmount(decimal value, byte decimals)
        {
            // Every row in a matrix therefore rounds with the owner's RoundingMethod and
            // PriceRound.
            return _parent.Matrix.Parent.RoundValue(value, decimals); 
        }

        public boaItemMatrixIE Matrix
        {
            get { return _parent.Matrix; }
        }

        #endregion Properties

        #region Accessors

        public string Detail1
        {
            get { return _component.Detail1; }
        }

        public string Detail2
        {
            get { return _component.Detail2; }
        }

        public string Detail3
        {
            get { return _component.Detail3; }
        }

        #endregion Accessors

        #region Sort

        /// <summary>
        /// Compares one detail value per matrix dimension, in order, with the current culture, and
        /// stops at the first difference. With Dimensions 2, rows with equal Detail1 are ordered by
        /// Detail2. With Dimensions 0, all rows compare equal. Past three dimensions ItemIndex
        /// gives null for both rows, which compares as equal.
        /// </summary>
        public int CompareTo(borItemMatrixIE item)
        {
            int ret = 0;
            for (int i=0; i<Matrix.Dimensions; i++)
            {
                ret = System.StringComparer.CurrentCulture
                    .Compare(this.ItemIndex(i), item.ItemIndex(i));
                if (ret != 0)
                    return ret;
            }
            return ret;
        }

        #endregion Sort

        private string ItemIndex(int i)
        {
            switch (i)
            {
                case 0: return Detail1;
                case 1: return Detail2;
                case 2: return Detail3;
                default: return null;
            }
        }

        #region Update

        /// <summary>
        /// Looks up a public property by name on the runtime type. An unknown or read-only name is
        /// silently ignored, and a value of the wrong type makes SetValue throw.
        /// </summary>
        public void UpdateByValue(string property, object value)
        {
            if (string.IsNullOrEmpty(property))
                return;

            PropertyInfo pi = GetType().GetProperty(property);
            if (pi != null && pi.CanWrite)
                pi.SetValue(this, value, null);
        }

        public void UpdateByFormula(string property, string baseprop, rrFormulaOperator oper, decimal formula)
        {
            if (string.IsNullOrEmpty(property))
                return;
            if (string.IsNullOrEmpty(baseprop))
                return;

            // Starts at 0, so if baseprop is not a readable property the formula is applied to
            // zero.
            decimal? value = default(decimal);

            PropertyInfo pi = GetType().GetProperty(baseprop);
            if (pi != null && pi.CanRead)
                value = Convert.ToDecimal(pi.GetValue(this, null));

            // For example, a base value of 10 with FO_MULTIPLY and formula 1.5 sets the target to
            // 15.0.
            switch (oper)
            {
                // Plus
                case rrFormulaOperator.FO_PLUS:
                    value = value + formula;
                    break;
                // Minus
                case rrFormulaOperator.FO_MINUS:
                    value = value - formula;
                    break;
                // Multiply
                case rrFormulaOperator.FO_MULTIPLY:
                    value = value * formula;
                    break;
                // Divide
                case rrFormulaOperator.FO_DIVIDE:
                    // Dividing by zero yields null, and the method then returns without updating.
                    if (formula == 0M)
                        value = null;
                    else
                        value = value / formula;
                    break;
                case rrFormulaOperator.FO_NONE:
                    break;
            }

            if (!value.HasValue)
                return;

            // The boxed decimal must suit the target property's type for the set to succeed.
            UpdateByValue(property, value.Value);
        }

        #endregion

        #region Abstract Implementation

        protected override xRecordBuildMode xRecordMode
        {
            get { return xRecordBuildMode.UpdateItem; }
        }

        #endregion Abstract

        #region Miscellaneous ----------------------------------------------------------

        /// <summary>
        /// Compares REC with its previous copy xREC and maps bits 1 to 8 onto params 16 to 23, so
        /// bit n goes to param 15 plus n. Bit 6 and param 21 are never written. For a new record,
        /// or when xREC is null, flags stays zero, each param receives an unset bit, and the method
        /// returns false.
        /// </summary>
        internal bool ApplyChangeFlags()
        {
            int flags = 0;
            if (xREC != null && REC.RecState != DataRecState.New)
            {
                if (REC.Cost != xREC.Cost)
                    flags = BitEncoder.Set(flags, 1, true);
                if (REC.Price != xREC.Price)
                    flags = BitEncoder.Set(flags, 2, true);
                if (REC.PriceA != xREC.PriceA
                    || REC.PriceB != xREC.PriceB
                    || REC.PriceC != xREC.PriceC)
                    flags = BitEncoder.Set(flags, 3, true);
                if (REC.PriceLowerBound != xREC.PriceLowerBound
                    || REC.PriceUpperBound != xREC.PriceUpperBound)
                    flags = BitEncoder.Set(flags, 4, true);

                bool saleChanged = REC.SalePrice != xREC.SalePrice
                    || REC.SaleStartDate != xREC.SaleStartDate
                    || REC.SaleEndDate != xREC.SaleEndDate;
                // A sale change sets bit 5 only when both the start and end dates are present, so
                // clearing either date leaves it unset.
                if (saleChanged)
                    flags = BitEncoder.Set(flags, 5, REC.SaleStartDate.HasValue && REC.SaleEndDate.HasValue);

                if (REC.ReorderPoint != xREC.ReorderPoint || REC.RestockLevel != xREC.RestockLevel)
                    flags = BitEncoder.Set(flags, 7, true);
                if (REC.TaxID != xREC.TaxID)
                    flags = BitEncoder.Set(flags, 8, true);
            }
            REC.SetParam(16, BitEncoder.Get(flags, 1));
            REC.SetParam(17, BitEncoder.Get(flags, 2));
            REC.SetParam(18, BitEncoder.Get(flags, 3));
            REC.SetParam(19, BitEncoder.Get(flags, 4));
            REC.SetParam(20, BitEncoder.Get(flags, 5));
            REC.SetParam(22, BitEncoder.Get(flags, 7));
            REC.SetParam(23, BitEncoder.Get(flags, 8));

            // The collection's PrepareHQWksh combines this result across changed rows.
            return flags != 0;
        }

        #endregion

    }
}
