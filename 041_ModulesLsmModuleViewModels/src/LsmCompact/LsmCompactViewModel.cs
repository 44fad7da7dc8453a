/*
 * Window view model for a compact live speech map. It forwards ear and dual-plot settings to the
 * shared LsmTestViewModel and maps a compact state onto the parent's selected test and curve type.
 * Its View is a fixed placeholder text block built once in the constructor. Back closes this
 * window through the module's dialog helper. Tube calibration is delegated to the parent and
 * enabled only when the test can start.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using Common.Interfaces.Enums;
using Seldavex.MvvmTools.Commands;
using Seldavex.MvvmTools.Helpers.Implementations;
using Seldavex.MvvmTools.Interfaces;
using Modules.LsmModule.ViewModels.LiveSpeechMap;
using Modules.LsmModule.Views.LiveSpeechMapCompact;
using Modules.RemModule.ViewModels.RemCommon;

namespace Modules.LsmModule.ViewModels.LsmCompact;

internal class LsmCompactViewModel : PropertyChangeHelper, IWindowViewModel, IRemLegendViewModel
{
    private readonly LsmTestViewModel m_lsmTestViewModel;
    private readonly LsmViewModel m_lsmViewModel;
    private readonly FrameworkElement m_view;
    /// <summary>
    /// The field starts as Ltas without running the setter, so construction changes neither the
    /// parent's selection nor the curve type.
    /// </summary>
    private LsmCompactState m_state = LsmCompactState.Ltas;

    public LsmCompactViewModel(LsmTestViewModel lsmTestViewModel, LsmViewModel lsmViewModel)
    {
        m_lsmTestViewModel = lsmTestViewModel;
        m_lsmViewModel = lsmViewModel;
        BackCommand = new ManualCommand(() => lsmViewModel.ModuleController.DialogHelper.CloseWindow(this));
        ShowTubeCalibrationCommand = new ManualCommand(ShowTubeCalibration, () => m_lsmTestViewModel.CanStart);

        m_view = new TextBlock()
        {
            Text = "Not implemented",
            FontSize = 24,
            Padding = new Thickness(10)
        };
    }

    public BaseRemTestViewModel RemTestViewModel => m_lsmTestViewModel;

    public LsmTestViewModel LiveSpeechMapViewModel => m_lsmTestViewModel;

    public Type WindowsType => typeof(LiveSpeechMapCompactView);

    public LsmViewModel LsmViewModel => m_lsmViewModel;

    public Earside Earside
    {
        get => m_lsmTestViewModel.Earside;
        // The value lives in the test view model; no local copy is kept.
        set => SetProperty(value, Earside, () => m_lsmTestViewModel.Earside = value);
    }

    public bool UseDualPlot
    {
        get => m_lsmTestViewModel.UseDualPlot;
        set => SetProperty(value, UseDualPlot, () => m_lsmTestViewModel.UseDualPlot = value);
    }

    public LsmCompactState State
    {
        get => m_state;
        set
        {
            // An equal state returns early, so the test is not re-selected and no change is
            // announced.
            if (value == m_state) return;
            m_state = value;
            switch (m_state)
            {
                case LsmCompactState.Aud:
                    // FirstOrDefault yields null when no test has this id, and that null is
                    // assigned as the selection.
                    m_lsmViewModel.SelectedTest = m_lsmViewModel.Tests.FirstOrDefault(n => n.TestId == TestId.Audiometry);
                    break;
                case LsmCompactState.Peaks:
                    m_lsmViewModel.SelectedTest = m_lsmViewModel.Tests.FirstOrDefault(n => n.TestId == TestId.LiveSpeechMap);
                    // Peaks and Ltas both select the live speech map test and differ only in the
                    // curve type they set.
                    m_lsmTestViewModel.LsmCurveType = LsmCurveType.Peaks;
                    break;
                case LsmCompactState.Ltas:
                    m_lsmViewModel.SelectedTest = m_lsmViewModel.Tests.FirstOrDefault(n => n.TestId == TestId.LiveSpeechMap);
                    m_lsmTestViewModel.LsmCurveType = LsmCurveType.Ltas;
                    break;
                // Undefined only records the state and leaves the parent's selection untouched.
                case LsmCompactState.Undefined:
                    break;
                // Values outside the declared states throw.
                default: throw new ArgumentOutOfRangeException();
            }

            OnPropertyChanged(nameof(State));
        }
    }

    private void ShowTubeCalibration() => m_lsmViewModel.ShowTubeCalibration();


    public ICommand BackCommand { get; }

    public ManualCommand ShowTubeCalibrationCommand { get; }

    public FrameworkElement View => m_view;
}
