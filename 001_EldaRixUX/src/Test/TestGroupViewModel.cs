using System;
using System.Collections.Generic;
using System.Linq;
using EldaRix.Test;
using EldaRix.ViewModel;
using System.Windows.Media;
using System.ComponentModel;

namespace EldaRix.UX.Test
{
    /// <summary>
    /// Viewmodel for a test group.
    /// </summary>
    public class TestGroupViewModel : ViewModelBase
    {
        public TestGroup Model { get; protected set; }
        public ViewModelProperty<string> Title { get; protected set; }
        public ViewModelProperty<int> SelectedIndex { get; protected set; }

        public TestGroupViewModel(TestGroup testgroup)
        {
            if (testgroup == null) throw new Exception("TestGroupViewModel() - with null test group.");

            Model = testgroup;

            Title = AddProperty(() => Title,
                () => { return Model.HeaderText; }, null);

            SelectedIndex = AddProperty(() => SelectedIndex);

            make();
        }

        /// <summary>
        /// Make a view model for each item. It does not include sub groups items, only top level items.
        /// </summary>
        protected void make()
        {
            // Walks the linked list in order, so child index i matches the i-th top level item;
            // SelectTestItem relies on that to turn a match into SelectedIndex.
            for (LinkedListNode<TestItem> n = Model.Items.First; n != null; n = n.Next)
            {
                TestItemViewModel evm = new TestItemViewModel(n.Value);
                AttachChild(evm);
            }
        }

        /// <summary>
        /// Find the index of an item in our children and set the selection to that item.
        /// </summary>
        public void SelectTestItem(TestItem i)
        {
            // Reset first so an item that is not a child leaves the selection at -1, meaning
            // nothing selected, rather than on the previous row.
            SelectedIndex.Value = -1;
            // Matches by reference on the model, so only the exact TestItem instance passed in is
            // found; the first match wins if an item appears twice.
            var q = from v in Children.Cast<TestItemViewModel>() where v.Model == i select v;
            if (q != null && q.Count() > 0)
                SelectedIndex.Value = Children.IndexOf(q.First());
        }
    }

    /// <summary>
    /// Test item view model.
    /// </summary>
    public class TestItemViewModel : ViewModelBase
    {
        public TestItem Model { get; protected set; }
        public ViewModelProperty<string> Title { get; protected set; }
        public ViewModelProperty<string> ExpectedResult { get; protected set; }
        public ViewModelProperty<string> ActualResult { get; protected set; }
        public ViewModelProperty<string> Status { get; protected set; }
        public ViewModelProperty<Brush> Brush { get; protected set; }
        public ViewModelProperty<double> Opacity { get; protected set; }

        protected string m_status
        {
            get
            {
                // we display fail counts greater than 1.
                if (Model.FailCount > 1)
                    return String.Format("{0} ({1} Fails)", Model.Status.ToString(), Model.FailCount);

                return Model.Status.ToString();
            }
        }

        protected Brush m_brush
        {
            get
            {
                // Order matters: Aborted and Skipped win over the counts, then any failure wins
                // over any pass, so an item with 2 passes and 1 fail is red.
                if (Model.Status == TestFunctionStatus.Aborted) return System.Windows.Media.Brushes.Blue;

                if (Model.Status == TestFunctionStatus.Skipped) return System.Windows.Media.Brushes.Yellow;
                if (Model.FailCount > 0) return System.Windows.Media.Brushes.Red;
                if (Model.PassCount > 0) return System.Windows.Media.Brushes.Green;
                // Returning null leaves the brush unset when nothing has run yet.
                return null;
            }
        }

        protected double m_opacity
        {
            get
            {
                // Only the Pending status is faded to 0.7; every other status is drawn fully opaque.
                if (Model.Status != TestFunctionStatus.Pending) return 1.0; return .7;
            }
        }

        public TestItemViewModel(TestItem model)
        {
            if (model == null) throw new Exception("TestItemViewModel() - with null model.");

            Model = model;
            // The handler holds this view model alive for as long as the model lives, since it is
            // never detached here.
            Model.PropertyChanged += new PropertyChangedEventHandler(Model_PropertyChanged);

            Title = AddProperty(() => Title,
                () => { return Model.HeaderText; }, null);

            ExpectedResult = AddProperty(() => ExpectedResult,
                () => { return Model.ExpectedResultText; }, null);

            ActualResult = AddProperty(() => ActualResult,
                () => { return Model.ActualResultText; }, null);

            Status = AddProperty(() => Status,
                () => { return m_status; }, null);

            Brush = AddProperty(() => Brush,
                () => { return m_brush; }, null);

            Opacity = AddProperty(() => Opacity,
                () => { return m_opacity; }, null);
        }

        private void Model_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Any model property change refreshes all six values, because status, brush and
            // opacity each read several model fields.
            Title.Refresh();
            ExpectedResult.Refresh();
            ActualResult.Refresh();
            Status.Refresh();
            Brush.Refresh();
            Opacity.Refresh();
        }
    }
}
