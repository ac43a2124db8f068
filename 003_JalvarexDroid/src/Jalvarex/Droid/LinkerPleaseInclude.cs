/*
 * Each Include method references members that are otherwise reached only through reflection:
 * constructors, property getters and setters, events and methods used by data binding, layout
 * inflation or the IoC container. The Xamarin linker then keeps them in the build. The bodies do
 * nothing meaningful. Each one names the members it needs so that they appear as static
 * references.
 */
using System;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Windows.Input;
using Android.App;
using Android.Support.Design.Widget;
using Android.Text;
using Android.Views;
using Android.Widget;
using MvvmCross.Binding.BindingContext;
using MvvmCross.IoC;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;

namespace Jalvarex.Droid
{
    // Note: This file is never used as code;
    // it is here to tell the Xamarin linker
    // to include some methods/constructors
    // which may only be accessed by XML.

    public class LinkerPleaseInclude
    {
        public void Include()
        {
            // The four WheelPicker constructor arities are each referenced, so inflation keeps
            // whichever overload it picks.
            new Valvonix.WheelPicker(null);
            new Valvonix.WheelPicker(null, null);
            new Valvonix.WheelPicker(null, null, 0);
            new Valvonix.WheelPicker(null, null, 0, 0);
            new MvvmCross.Platforms.Android.Binding.Target.MvxCompoundButtonCheckedTargetBinding(null, null);
            // Assigning Error keeps the setter that an Error binding on TextInputEditText writes
            // to.
            new TextInputEditText(null).Error = "";
            new MvvmCross.Droid.Support.V7.RecyclerView.ItemTemplates.MvxDefaultTemplateSelector();
            new MvvmCross.ViewModels.MvxViewModelViewTypeFinder(null, null);
            // The three nulls only select the three-argument MyAppStart constructor, which the
            // container builds later.
            new MyAppStart(null, null, null);
            new Valvonix.MvvmCross.UserInteraction.Droid.UserInteraction();
        }

        public void Include(Button button)
        {
            // Subscribing to Click and assigning Text keeps the event accessor and both Text
            // accessors for binding.
            button.Click += (s, e) => button.Text = button.Text ?? "";
        }

        public void Include(CheckBox checkBox)
        {
            checkBox.CheckedChange += (sender, args) => checkBox.Checked = !checkBox.Checked;
        }

        public void Include(Switch @switch)
        {
            @switch.CheckedChange += (sender, args) => @switch.Checked = !@switch.Checked;
        }

        public void Include(View view)
        {
            view.Click += (s, e) => view.ContentDescription = view.ContentDescription ?? "";
        }

        public void Include(TextView text)
        {
            // The TextView and CheckedTextView overloads are kept separate so that each type's own
            // AfterTextChanged and Hint members are referenced.
            text.AfterTextChanged += (sender, args) => text.Text = text.Text ?? "";
            text.Hint = text.Hint ?? "";
        }

        public void Include(CheckedTextView text)
        {
            text.AfterTextChanged += (sender, args) => text.Text = text.Text ?? "";
            text.Hint = text.Hint ?? "";
        }

        public void Include(CompoundButton cb)
        {
            cb.CheckedChange += (sender, args) => cb.Checked = !cb.Checked;
        }

        public void Include(SeekBar sb)
        {
            // The increment reads and writes Progress, so both accessors survive.
            sb.ProgressChanged += (sender, args) => sb.Progress += 1;
        }

        public void Include(RadioGroup radioGroup)
        {
            // Using args.CheckedId keeps the event-args getter as well as Check.
            radioGroup.CheckedChange += (sender, args) => radioGroup.Check(args.CheckedId);
        }

        public void Include(RadioButton radioButton)
        {
            radioButton.CheckedChange += (sender, args) => radioButton.Checked = args.IsChecked;
        }

        public void Include(RatingBar ratingBar)
        {
            // Adding zero still compiles to a get and a set of Rating.
            ratingBar.RatingBarChange += (sender, args) => ratingBar.Rating += 0;
        }

        public void Include(Activity act)
        {
            act.Title = act.Title ?? "";
        }

        public void Include(INotifyCollectionChanged changed)
        {
            changed.CollectionChanged += (s, e) =>
            {
                // Formatting every event-args property references each getter that
                // collection-change handling reads.
                var test = string.Format("{0}{1}{2}{3}{4}", e.Action, e.NewItems, e.NewStartingIndex, e.OldItems, e.OldStartingIndex);
            };
        }

        public void Include(ICommand command)
        {
            command.CanExecuteChanged += (s, e) =>
            {
                // Referencing CanExecute and Execute together with CanExecuteChanged keeps the
                // whole ICommand surface that command bindings use.
                if (command.CanExecute(null)) { command.Execute(null); }
            };
        }

        public void Include(MvxPropertyInjector injector)
        {
            // Overwriting the parameter has no effect outside the method. It exists only to
            // reference the parameterless constructor.
            injector = new MvxPropertyInjector();
        }

        public void Include(INotifyPropertyChanged changed)
        {
            changed.PropertyChanged += (sender, e) =>
            {
                var x = e.PropertyName;
            };
        }

        public void Include(MvxTaskBasedBindingContext context)
        {
            context.Dispose();
            // Both Dispose and the parameterless constructor are referenced.
            new MvxTaskBasedBindingContext().Dispose();
        }

        public void Include(MvxNavigationService service, IMvxViewModelLoader loader)
        {
            // Keeps the two-argument constructor, the same shape that MyNavigationService passes
            // to its base.
            service = new MvxNavigationService(null, loader);
        }
    }
}
