/*
 * Builds the rows of a read-only table from a test's shown curves, targets and audiograms, with
 * one value per table frequency, and lays them out as a DataGrid. The constructor gathers every
 * row at once, so later changes to the curves do not reach an open table. Curves and targets are
 * read through BaseRemCurveViewModel.ValueAt on their frequency/level points, while audiograms are
 * read with their own FindLevel.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using Common.Data.Rem.Common;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Enums;
using Common.SelviTixUiElements.Module.ViewModels.Aud.Audiometry.Audiogram;
using Seldavex.MvvmTools.Interfaces;
using Seldavex.MvvmTools.Services;

namespace Common.SelviTixUiElements.Module.ViewModels.Rem
{
    /// <summary>
    /// One row of a REM data table: a curve, target or audiogram with its value [dB] at each of
    /// the table's frequencies (null where it has none).
    /// </summary>
    public class RemDataContainer
    {
        public string Name { get; set; }
        public Earside Earside { get; set; }
        public Color? Color { get; set; }
        public string Comment { get; set; }
        public double?[] Values { get; set; }
    }

    /// <summary>
    /// The values of a test's curves, targets and audiograms at the audiometric frequencies, shown
    /// as a table in a dialog or printed.
    /// </summary>
    public class RemDataTableViewModel : BaseDialogViewModel
    {
        /// <summary>
        /// Rows are added in a fixed order: curves, then added curves, then targets, then
        /// audiograms; null collections and null entries are skipped.
        /// </summary>
        public RemDataTableViewModel(TestId testId, IEnumerable<IRemCurveViewModel> curves, IEnumerable<ITargetCurveViewModel> targets,
                                     IEnumerable<AudiogramCurveViewModel> audiograms, IEnumerable<IRemCurveViewModel> addedCurves,
                                     int[] frequencies = null, bool showComments = false)
        {
            TestId = testId;
            Title = testId.ToString();
            ShowComments = showComments;
            // Without given frequencies the table uses the audiometric ones from AudConstants.
            Frequencies = frequencies ?? AudConstants.Frequencies;
            // The dialog has a single OK button.
            m_buttons.Add(new DialogButton(ButtonType.OK));

            var containers = new List<RemDataContainer>();
            foreach (var curve in (curves ?? Enumerable.Empty<IRemCurveViewModel>()).Concat(addedCurves ?? Enumerable.Empty<IRemCurveViewModel>()))
            {
                // Hidden curves get no row, so the table lists only what the graph shows.
                if (curve == null || !curve.IsShown) continue;
                var points = Points(curve);
                containers.Add(new RemDataContainer
                {
                    Name = curve.ToDescription(), Earside = curve.Earside, Color = curve.Color,
                    Comment = showComments ? (curve.BaseRemCurveData as BaseRemCurveData)?.Comment : null,
                    Values = Frequencies.Select(f => BaseRemCurveViewModel.ValueAt(points, f)).ToArray()
                });
            }
            foreach (var target in targets ?? Enumerable.Empty<ITargetCurveViewModel>())
            {
                // MakePoints returns null for a target that is not calculated, so the IsCalculated
                // check must come before the Select on the next line.
                if (target == null || !target.IsShown || target.IsSuppressed || !target.IsCalculated) continue;
                // Target gain becomes the Y value, so a target row is read at the table
                // frequencies the same way as a curve row.
                var points = target.MakePoints().Select(p => new Point(p.Frequency, p.Gain)).ToList();
                containers.Add(new RemDataContainer
                {
                    Name = target.FittingCurveType + " " + target.InputLevel, Earside = target.Earside, Color = target.Color,
                    Values = Frequencies.Select(f => BaseRemCurveViewModel.ValueAt(points, f)).ToArray()
                });
            }
            foreach (var audiogram in audiograms ?? Enumerable.Empty<AudiogramCurveViewModel>())
            {
                // An audiogram row holds its thresholds at each table frequency, as given by
                // FindLevel, and is named after its transducer.
                var data = audiogram?.AudiometryCurveData;
                if (data == null) continue;
                containers.Add(new RemDataContainer
                {
                    Name = data.TransducerShortName, Earside = data.Earside, Color = audiogram.Color,
                    Values = Frequencies.Select(f => data.FindLevel(f)).ToArray()
                });
            }
            RemDataContainers = containers;
        }

        /// <summary>
        /// Pairs each frequency with the level at the same index; Zip stops at the shorter array,
        /// and a curve without frequencies gives null.
        /// </summary>
        private static IList<Point> Points(IRemCurveViewModel curve) =>
            curve.Frequencies?.Zip(curve.Levels, (f, l) => new Point(f, l)).ToList();

        public TestId TestId { get; }

        public bool ShowComments { get; }

        public int[] Frequencies { get; }

        public IList<RemDataContainer> RemDataContainers { get; }

        /// <summary>Shows the table in a dialog of the program's dialog helper.</summary>
        public static void ShowDialog(RemDataTableViewModel viewModel) =>
            SeldavexServiceProvider.ResolveOrDefault<IDialogHelper>()?.ShowDialog(viewModel);

        /// <summary>
        /// Columns are Name, Earside, one per frequency and an optional Comment. Each frequency
        /// column has the frequency in Hz as its header and binds by index, e.g. with frequencies
        /// 250 and 500 the bindings are Values[0] and Values[1], shown with one decimal.
        /// </summary>
        protected override FrameworkElement GenerateView()
        {
            var grid = new DataGrid { AutoGenerateColumns = false, IsReadOnly = true, ItemsSource = RemDataContainers };
            grid.Columns.Add(new DataGridTextColumn { Binding = new Binding(nameof(RemDataContainer.Name)) });
            grid.Columns.Add(new DataGridTextColumn { Binding = new Binding(nameof(RemDataContainer.Earside)) });
            for (int i = 0; i < Frequencies.Length; i++)
                grid.Columns.Add(new DataGridTextColumn { Header = Frequencies[i], Binding = new Binding($"Values[{i}]") { StringFormat = "0.0" } });
            if (ShowComments) grid.Columns.Add(new DataGridTextColumn { Binding = new Binding(nameof(RemDataContainer.Comment)) });
            return grid;
        }
    }
}
