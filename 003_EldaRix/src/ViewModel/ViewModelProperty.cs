/*
 * A single observable value owned by a view model. It either stores its value or reaches it
 * through getter and setter delegates, keeps the first accepted value as a baseline to report
 * modified and touched states, and after each accepted write notifies its owner and refreshes its
 * dependants. Derived properties read their value through a getter and are re-set by Refresh when
 * a source changes, which notifies the owner for them as well.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;

namespace EldaRix.ViewModel
{
	public class ViewModelProperty<T> : IViewModelProperty
	{
		public ViewModelPropertyCategory Categories;
		protected T m_value;
		/// <summary>
		/// Null until the first AddDependant; dependants are refreshed in the order they were
		/// added.
		/// </summary>
		public LinkedList<IViewModelProperty> Dependants;
		public ViewModelBase Owner
		{
			get;
			protected set;
		}
		public Expression<Func<ViewModelProperty<T>>> Id
		{
			get;
			protected set;
		}
		public bool NotifyModifiedChanged
		{
			get;
			set;
		}
		public ViewModelProperty<T>.SetDelegate<T> Setter
		{
			get;
			set;
		}
		public ViewModelProperty<T>.GetDelegate<T> Getter
		{
			get;
			set;
		}
		public ViewModelProperty<T>.ValidateDelegate<T> Validator
		{
			get;
			set;
		}
		public T Value
		{
			get
			{
				// A getter takes precedence over the stored field.
				if (this.Getter == null)
				{
					return this.m_value;
				}
				return this.Getter();
			}
			set
			{
				bool isModified = this.IsModified;
				// A rejected value returns at once: nothing is stored, no baseline is set and no
				// notification is sent.
				if (this.Validator != null && !this.Validator(value))
				{
					return;
				}
				if (this.Setter == null)
				{
					this.m_value = value;
				}
				else
				{
					this.Setter(value);
				}
				// The first accepted write becomes the baseline; later writes mark the property
				// touched, even when the value is unchanged.
				if (!this.IsInitialized)
				{
					this.IsInitialized = true;
					this.InitialValue = value;
				}
				else
				{
					this.IsTouched = true;
				}
				// The owner is notified on every accepted write, including writes that change
				// nothing.
				this.Owner.NotifyPropertyChanged<T>(this);
				// This fires only when the modified state flips: with baseline 5, writing 6 fires,
				// writing 7 does not, and writing 5 fires again.
				if (this.IsModified != isModified && this.NotifyModifiedChanged)
				{
					this.Owner.OnPropertyModifyChanged<T>(this);
				}
				// Each Refresh writes the dependant, which notifies and cascades to its own
				// dependants, so dependencies must not form a cycle.
				if (this.Dependants != null)
				{
					for (LinkedListNode<IViewModelProperty> linkedListNode = this.Dependants.First; linkedListNode != null; linkedListNode = linkedListNode.Next)
					{
						linkedListNode.Value.Refresh();
					}
				}
			}
		}
		public T InitialValue
		{
			get;
			protected set;
		}
		public bool IsInitialized
		{
			get;
			protected set;
		}
		public bool IsModified
		{
			get
			{
				// Compares the current Value, read through any getter, with the baseline; a
				// property never initialized is never modified.
				return this.IsInitialized && !EqualityComparer<T>.Default.Equals(this.Value, this.InitialValue);
			}
		}
		public bool IsTouched
		{
			get;
			protected set;
		}
		public bool IsViewable
		{
			get;
			set;
		}
		public bool IsEditable
		{
			get;
			set;
		}
		/// <summary>
		/// Starts uninitialized, so the first accepted write becomes the baseline.
		/// </summary>
		public ViewModelProperty(ViewModelBase owner, Expression<Func<ViewModelProperty<T>>> id)
		{
			if (owner == null || id == null)
			{
				throw new Exception("ViewModelProperty() - with no owner and/or id.");
			}
			this.Owner = owner;
			this.Id = id;
			this.IsTouched = false;
			this.IsInitialized = false;
			this.NotifyModifiedChanged = true;
		}
		public ViewModelProperty(ViewModelBase owner, Expression<Func<ViewModelProperty<T>>> id, T value)
		{
			if (owner == null || id == null)
			{
				throw new Exception("ViewModelProperty() - with no owner and/or id.");
			}
			this.Owner = owner;
			this.Id = id;
			// This write sets the baseline and notifies the owner during construction;
			// NotifyModifiedChanged is still false here, so no modify-change event is raised.
			this.Value = value;
			this.NotifyModifiedChanged = true;
		}
		/// <summary>
		/// The getter is required and the setter may be null; the baseline is read from the getter
		/// immediately, so the getter must work during construction.
		/// </summary>
		public ViewModelProperty(ViewModelBase owner, Expression<Func<ViewModelProperty<T>>> id, ViewModelProperty<T>.GetDelegate<T> getter, ViewModelProperty<T>.SetDelegate<T> setter)
		{
			if (owner == null || id == null || getter == null)
			{
				throw new Exception("ViewModelProperty() - with no owner and/or id and/or getter/setter.");
			}
			this.Owner = owner;
			this.Id = id;
			this.Getter = getter;
			this.Setter = setter;
			this.IsInitialized = true;
			this.InitialValue = this.Getter();
			this.NotifyModifiedChanged = true;
		}
		public ViewModelProperty(ViewModelBase owner, Expression<Func<ViewModelProperty<T>>> id, ViewModelProperty<T>.GetDelegate<T> getter, ViewModelProperty<T>.SetDelegate<T> setter, ViewModelProperty<T>.ValidateDelegate<T> validator)
		{
			if (owner == null || id == null || getter == null)
			{
				throw new Exception("ViewModelProperty() - with no owner and/or id and/or getter/setter.");
			}
			this.Owner = owner;
			this.Id = id;
			this.Getter = getter;
			this.Setter = setter;
			this.Validator = validator;
			this.IsInitialized = true;
			this.InitialValue = this.Getter();
			this.NotifyModifiedChanged = true;
		}
		/// <summary>
		/// Replaces the accessors without touching the baseline or sending notifications.
		/// </summary>
		public void SetAccessors(ViewModelProperty<T>.GetDelegate<T> getter, ViewModelProperty<T>.SetDelegate<T> setter)
		{
			this.Getter = getter;
			this.Setter = setter;
		}
		/// <summary>
		/// The value is set first and the baseline afterwards; a modify-change notification fires
		/// only when the final state differs from the state before the call.
		/// </summary>
		public void ReInitialize(T value)
		{
			bool isModified = this.IsModified;
			bool notifyModifiedChanged = this.NotifyModifiedChanged;
			// Suppressed so that the inner write cannot raise an event against the old baseline;
			// the finally block restores the flag even if a handler throws.
			this.NotifyModifiedChanged = false;
			try
			{
				this.Value = value;
			}
			finally
			{
				this.NotifyModifiedChanged = notifyModifiedChanged;
			}
			this.InitialValue = value;
			this.IsInitialized = true;
			this.IsTouched = false;
			if (this.IsModified != isModified && this.NotifyModifiedChanged)
			{
				this.Owner.OnPropertyModifyChanged<T>(this);
			}
		}
		/// <summary>
		/// With a getter, a fresh value is pulled and written, which for a derived property without
		/// a setter only fills the unused field. Without a getter, the same value is written again
		/// purely to notify and cascade. Either way the property is marked touched.
		/// </summary>
		public void Refresh()
		{
			if (this.Getter != null)
			{
				this.Value = this.Getter();
				return;
			}
			this.Value = this.m_value;
		}
		public void AddDependant(IViewModelProperty dependant)
		{
			// Null is ignored; duplicates are kept and refreshed once per entry.
			if (dependant == null)
			{
				return;
			}
			if (this.Dependants == null)
			{
				this.Dependants = new LinkedList<IViewModelProperty>();
			}
			this.Dependants.AddLast(dependant);
		}
		public bool GetIsModified()
		{
			return this.IsModified;
		}
		/// <summary>
		/// Writes the baseline back through Value, which notifies, then clears touched; a property
		/// never initialized is left as it is.
		/// </summary>
		public void Reset()
		{
			if (this.IsInitialized)
			{
				this.Value = this.InitialValue;
				this.IsInitialized = true;
				this.IsTouched = false;
			}
		}
		/// <summary>
		/// Takes the current value as the baseline without writing, so no notification is sent,
		/// even when the modified state changes.
		/// </summary>
		public void ReInitialize()
		{
			this.InitialValue = this.Value;
			this.IsInitialized = true;
			this.IsTouched = false;
		}
		public void ForceUpdateOwner()
		{
			// Notifies the owner without a write, leaving the baseline and the touched state
			// unchanged.
			this.Owner.NotifyPropertyChanged<T>(this);
		}
		public ViewModelPropertyCategory GetCategories()
		{
			return this.Categories;
		}
		public delegate U GetDelegate<U>();
		public delegate void SetDelegate<U>(U value);
		public delegate bool ValidateDelegate<U>(U value);
	}
}
