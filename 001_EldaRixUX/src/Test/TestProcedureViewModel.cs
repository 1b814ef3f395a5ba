/*
 * Wraps a test procedure for the UI as a tree of view models. The constructor requires a procedure
 * and attaches one TestGroupViewModel per group, in the procedure's group order. SelectTestItem
 * passes the item on to every child, and its loop casts each child to TestGroupViewModel.
 */
using System;
using System.Collections.Generic;
using EldaRix.Collections;
using EldaRix.Test;
using EldaRix.ViewModel;

namespace EldaRix.UX.Test
{
    public class TestProcedureViewModel : ViewModelBase
    {
        public TestProcedure Model { get; protected set; }

        public TestProcedureViewModel(TestProcedure testprocedure)
        {
            if (testprocedure == null)
            {
                throw new Exception("TestProcedureViewModel() - with null test procedure.");
            }
            Model = testprocedure;
            make();
        }

        protected void make()
        {
            for (LinkedListNode<TestGroup> node = Model.Groups.First; node != null; node = node.Next)
            {
                TestGroupViewModel cinv = new TestGroupViewModel(node.Value);
                AttachChild(cinv);
            }
        }

        public void SelectTestItem(TestItem i)
        {
            foreach (TestGroupViewModel g in Children)
            {
                g.SelectTestItem(i);
            }
        }
    }
}
