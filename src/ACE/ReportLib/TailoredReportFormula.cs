/*
 * Models the columns of a tailored report, each with a heading and a validity flag, in two forms.
 * The simple form holds one formula in a Parser bound to the statistics collection. The complex
 * form holds three formula texts as FormulaTokenizer objects resolved against the collection's
 * terms. Clone gives either form a copy with its own parser or tokenizers but the same texts and
 * flags. Complex columns start valid, reading their texts in internal form, while simple ones
 * start invalid; assigning a different external text to a complex column replaces that tokenizer
 * and clears ValidatedOk until something sets it again.
 */
using ACE.FormulaParser;

namespace ACE.ReportLib
{
    /// <summary>
    /// A column of a tailored report: its heading and whether its formula was found valid.
    /// </summary>
    public abstract class TailoredReportFormula
    {
        public string GuiDescription { get; set; }
        /// <summary>
        /// Set false by a new simple column and by any changed external text of a complex one; in
        /// this file it is set true only by the complex constructor and by Clone copying it.
        /// </summary>
        public bool ValidatedOk { get; set; }

        protected TailoredReportFormula(string guiDescription)
        {
            GuiDescription = guiDescription;
        }

        /// <summary>
        /// A copy that shares nothing that can be changed.
        /// </summary>
        public abstract TailoredReportFormula Clone();
    }

    /// <summary>
    /// A column given by one arithmetic formula over the collection's terms; the detail, group
    /// and total formulas are generated from it (CodeGenerator). New ones are not valid until
    /// their text parses.
    /// </summary>
    public class TailoredReportSimpleFormula : TailoredReportFormula
    {
        public Parser SimpleFormulaParser { get; private set; }
        public FormulaFormat FormulaFormat { get; set; }

        public TailoredReportSimpleFormula(string guiDescription, StatCollection collection, FormulaFormat format)
            : base(guiDescription)
        {
            // Each column gets its own Parser over the collection, so Clone below ends up with a
            // separate parser instead of sharing this one.
            SimpleFormulaParser = new Parser(collection);
            FormulaFormat = format;
            ValidatedOk = false;
        }

        public override TailoredReportFormula Clone()
        {
            TailoredReportSimpleFormula clone = new TailoredReportSimpleFormula(GuiDescription, SimpleFormulaParser.StatCollection, FormulaFormat);
            // The copy's new parser takes over the same internal text, so a formula is carried
            // across without the copy holding the original's Parser object.
            clone.SimpleFormulaParser.InternalRepresentation = SimpleFormulaParser.InternalRepresentation;
            // Copied after construction because the constructor always sets it false; without this
            // a validated column would come back unvalidated.
            clone.ValidatedOk = ValidatedOk;
            return clone;
        }
    }

    /// <summary>
    /// A column given by its three engine formulas (detail, group, total), kept in the internal
    /// form ({DbName}); the External forms name the terms by GuiName. A changed text must be
    /// checked again (ValidatedOk false).
    /// </summary>
    public class TailoredReportComplexFormula : TailoredReportFormula
    {
        /// <summary>
        /// Kept so the External setters can build new tokenizers against the same terms; Clone
        /// passes this same collection on, so original and copy share it.
        /// </summary>
        private StatCollection collection;

        public FormulaTokenizer tokenizedDataFormula { get; private set; }
        public FormulaTokenizer tokenizedGroupFormula { get; private set; }
        public FormulaTokenizer tokenizedTotalingFormula { get; private set; }

        public bool DataFormulaCorrect { get; set; }
        public bool GroupFormulaCorrect { get; set; }
        public bool TotalingFormulaCorrect { get; set; }

        public TailoredReportComplexFormula(string guiDescription, string dataFormula, string groupFormula, string totalingFormula, StatCollection collection)
            : base(guiDescription)
        {
            this.collection = collection;
            // collection.Terms is read here, so a null collection throws before any tokenizer is
            // built.
            tokenizedDataFormula = new FormulaTokenizer(dataFormula, FormulaRepresentation.Internal, collection.Terms);
            tokenizedGroupFormula = new FormulaTokenizer(groupFormula, FormulaRepresentation.Internal, collection.Terms);
            tokenizedTotalingFormula = new FormulaTokenizer(totalingFormula, FormulaRepresentation.Internal, collection.Terms);
            // A new complex column counts as valid, and the External setters below clear only
            // ValidatedOk, leaving these three per-formula flags as they were.
            DataFormulaCorrect = true;
            GroupFormulaCorrect = true;
            TotalingFormulaCorrect = true;
            ValidatedOk = true;
        }

        public string DataFormula
        {
            get { return tokenizedDataFormula.InternalRepresentation; }
        }

        public string GroupFormula
        {
            get { return tokenizedGroupFormula.InternalRepresentation; }
        }

        public string TotalingFormula
        {
            get { return tokenizedTotalingFormula.InternalRepresentation; }
        }

        public string ExternalDataFormula
        {
            get { return tokenizedDataFormula.ExternalRepresentation; }
            set
            {
                // Assigning the text it already has keeps the tokenizer and leaves ValidatedOk
                // unchanged; any other string, even one differing only in spacing, replaces the
                // tokenizer and clears it.
                if (value != ExternalDataFormula)
                {
                    // The new text is read in external form (terms by GuiName); DataFormula
                    // afterwards gives the same formula in internal form through this tokenizer.
                    tokenizedDataFormula = new FormulaTokenizer(value, FormulaRepresentation.External, collection.Terms);
                    ValidatedOk = false;
                }
            }
        }

        public string ExternalGroupFormula
        {
            get { return tokenizedGroupFormula.ExternalRepresentation; }
            set
            {
                if (value != ExternalGroupFormula)
                {
                    tokenizedGroupFormula = new FormulaTokenizer(value, FormulaRepresentation.External, collection.Terms);
                    ValidatedOk = false;
                }
            }
        }

        public string ExternalTotalingFormula
        {
            get { return tokenizedTotalingFormula.ExternalRepresentation; }
            set
            {
                if (value != ExternalTotalingFormula)
                {
                    tokenizedTotalingFormula = new FormulaTokenizer(value, FormulaRepresentation.External, collection.Terms);
                    ValidatedOk = false;
                }
            }
        }

        public override TailoredReportFormula Clone()
        {
            // Built from the internal texts, so the copy gets fresh tokenizers; the flags are
            // copied afterwards because the constructor sets them all true, which would otherwise
            // turn an edited column with ValidatedOk false into a validated one.
            TailoredReportComplexFormula clone = new TailoredReportComplexFormula(GuiDescription, DataFormula, GroupFormula, TotalingFormula, collection);
            clone.DataFormulaCorrect = DataFormulaCorrect;
            clone.GroupFormulaCorrect = GroupFormulaCorrect;
            clone.TotalingFormulaCorrect = TotalingFormulaCorrect;
            clone.ValidatedOk = ValidatedOk;
            return clone;
        }
    }
}
