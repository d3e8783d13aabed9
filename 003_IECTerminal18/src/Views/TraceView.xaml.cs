/*
 * Keeps the trace list scrolled to its newest entry by watching the ListView's item collection and
 * bringing added items into view.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace IECTerminal18.Views
{
    /// <summary>
    /// Interaction logic for TraceView.xaml
    /// </summary>
    public partial class TraceView : UserControl
    {
        public TraceView()
        {
            InitializeComponent();

            ((System.Collections.Specialized.INotifyCollectionChanged)TraceListView.Items).CollectionChanged += ListView_CollectionChanged;
        }

        private void ListView_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Add)
            {
                // Only the first item of an add is scrolled to, so when several arrive in one
                // change the view stops at the first of them.
                TraceListView.ScrollIntoView(e.NewItems[0]);
            }
        }

        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {

        }
    }
}
