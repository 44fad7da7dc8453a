using System;
using System.Collections.Generic;

namespace Common.Config.Attributes
{
    /// <summary>
    /// ViewType
    /// </summary>
    public enum ViewType
    {
        /// <summary>
        /// Undefined
        /// </summary>
        Undefined,
        /// <summary>
        /// Bool
        /// </summary>
        Bool,
        /// <summary>
        /// String
        /// </summary>
        String,
        /// <summary>
        /// ListRadioButton
        /// </summary>
        ListRadioButton,
        /// <summary>
        /// ListRadioButtonNonUniform
        /// </summary>
        ListRadioButtonNonUniform,
        /// <summary>
        /// ComboBox
        /// </summary>
        ComboBox,
        /// <summary>
        /// ListCheckbox
        /// </summary>
        ListCheckbox,
        /// <summary>
        /// ListCheckboxNonUniform
        /// </summary>
        ListCheckboxNonUniform,
        /// <summary>
        /// IntText
        /// </summary>
        IntText,
        /// <summary>
        /// DoubleText
        /// </summary>
        DoubleText,
        /// <summary>
        /// Slider
        /// </summary>
        Slider,
        /// <summary>
        /// IntList
        /// </summary>
        IntList,
        /// <summary>
        /// Members are numbered by position, so inserting or reordering changes the numbers of the
        /// members that follow.
        /// </summary>
        ResetButton,
        DateTime,
        /// <summary>
        /// A path with a browse button; parameters: a string file filter, a bool for a folder.
        /// </summary>
        FilePath
    }

    /// <summary>
    /// ViewAttribute
    /// </summary>
    public class ViewAttribute : Attribute
    {
        /// <summary>
        /// ViewAttribute
        /// </summary>
        /// <param name="viewType"></param>
        /// <param name="parameters"></param>
        public ViewAttribute(ViewType viewType, params object[] parameters)
        {
            // The parameters are copied, and their meaning depends on the view type.
            this.ViewType = viewType;
            this.Parameters = new List<object>(parameters);
        }

        /// <summary>
        /// ViewType
        /// </summary>
        public ViewType ViewType { get; }

        /// <summary>
        /// Parameters
        /// </summary>
        public List<object> Parameters { get; }
    }
}
