/*
 * Declares the contract view models use to open windows, modal windows and dialogs, and to show
 * message and input prompts, without depending on concrete window classes. The prompt methods
 * return tasks, so callers await the user's answer.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;

namespace EvmeVia.Abstractions
{
    public interface IWindowService
    {
        Window ShowWindow(object viewModel, string title);
        void ShowDialog(object viewModel, string title);
        void ShowOkMessage(string title, string message);
        Task<bool> ShowYesNoMessage(string title, string message, string affirmativeButtonText, string negativeButtonText);
        /// <summary>
        /// The nullable bool result leaves room for a third outcome beside the affirmative and
        /// negative answers.
        /// </summary>
        Task<bool?> ShowYesNoCancelMessage(string title, string message, string affirmativeButtonText = "Yes", string negativeButtonText = "No", string cancelButtonText = "Cancel");
        Task<string> ShowInputDialog(string title, string message, string affirmativeButtonText = "Yes", string negativeButtonText = "No", string defaultText ="");
        /// <summary>
        /// The tuple pairs a bool with the entered numbers; initValues is optional and defaults to
        /// null.
        /// </summary>
        Task<Tuple<bool, List<double>>> ShowMultipleInputDialogDouble(string title, string message, string[] labels, double[] initValues = null, string affirmativeButtonText = "Yes", string negativeButtonText = "No", string defaultText = "");
        Window ShowModal(object viewModel, string title);
        String TitleBarImageUri { get; set; }

    }
}
