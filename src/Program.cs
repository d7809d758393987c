/*
 * Starts the editor form on a single-threaded apartment message loop.
 */
using System;
using System.Windows.Forms;

static class Program {
  [STAThread]
  static void Main() {
    Application.Run(new RetsudenEditorForm());
  }
}
