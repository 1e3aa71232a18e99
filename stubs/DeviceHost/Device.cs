// Stands in for the Android device and MvvmCross's presenter side of it. It starts the app's launcher
// activity, makes the activities the app asks for (the presenter's intents), runs their lifecycle and
// keeps them in a stack; a finished activity is destroyed and the one below resumes. It prints the top
// screen and reads lines, one at a time, as a person would type them:
//   set Property value | run Command [argument] | show Collection | answer [text] | location lat lon | push text
//   | tap lat lon (on the screen's map) | stroke x,y x,y ... (a finger over the screen's drawing view) | back | quit
// An argument or value may be Collection[i], an item of a collection property of the screen; it, a
// property or a command may be a path from the screen, such as Collection[i].Tasks[j].Command. A drop-down's
// populate function (a Func<Task> property) runs as a command does.
// App code runs on the device's main thread, one piece at a time, with its awaits coming back to it
// (as on Android's main looper); the reading thread meanwhile takes the `answer` to a dialog it puts up.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.Tracing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Android.App;
using Android.Content;
using AndroidX.Fragment.App;
using MvvmCross;
using MvvmCross.Platforms.Android.Views;
using MvvmCross.Plugin.Location;
using MvvmCross.ViewModels;

namespace DeviceHost
{
    public class Device
    {
        readonly TextReader _input;
        readonly TextWriter _output;
        readonly bool _echo;
        readonly Instrumentation _instrumentation = new Instrumentation();
        readonly ConcurrentQueue<TaskCompletionSource<string>> _questions = new ConcurrentQueue<TaskCompletionSource<string>>();
        readonly MainThread _mainThread;
        readonly Work _work;

        /// <summary>The activities, the top one last.</summary>
        readonly List<Activity> _stack = new List<Activity>();

        public Device(TextReader input, TextWriter output, bool echo)
        {
            _input = input;
            _output = TextWriter.Synchronized(output);
            _echo = echo;
            _mainThread = new MainThread(ex => _output.WriteLine("[exception] " + ex));
            Application.SynchronizationContext = _mainThread;
            _work = new Work(_mainThread);
        }

        /// <summary>The device's main thread: it runs what is posted to it in turn, and the awaits of that code come back to it.</summary>
        class MainThread : SynchronizationContext
        {
            readonly BlockingCollection<Action> _work = new BlockingCollection<Action>();
            readonly Thread _thread;

            public MainThread(Action<Exception> failed)
            {
                _thread = new Thread(() =>
                {
                    SetSynchronizationContext(this);
                    foreach (var work in _work.GetConsumingEnumerable())
                    {
                        if (_work.IsAddingCompleted)
                            continue;
                        try
                        {
                            work();
                        }
                        catch (Exception ex)
                        {
                            failed(ex);
                        }
                    }
                }) { IsBackground = true };
                _thread.Start();
            }

            /// <summary>The callback runs in the execution context of the code that posted it, so it is part of that code's Work.</summary>
            public override void Post(SendOrPostCallback callback, object state)
            {
                var context = ExecutionContext.Capture();
                lock (_work)
                    if (!_work.IsAddingCompleted)
                        _work.Add(() => ExecutionContext.Run(context, _ => callback(state), null));
            }

            /// <summary>It runs nothing more once what it runs now is done (30 seconds at most): neither what waits for its turn nor what is posted later.</summary>
            public void End()
            {
                lock (_work)
                    _work.CompleteAdding();
                _thread.Join(TimeSpan.FromSeconds(30));
            }

            /// <summary>Nothing is waiting for its turn.</summary>
            public bool Idle => _work.Count == 0;
        }

        /// <summary>
        /// The app code that the device runs and all that it sets off, followed through the execution context that
        /// flows into it (its awaits, async void handlers, tasks started and not awaited, Task.Run, timers, what it
        /// posts to the main thread): an AsyncLocal whose change handler counts the threads running a part of it.
        /// </summary>
        class Work
        {
            static readonly AsyncLocal<Work> Current = new AsyncLocal<Work>(change =>
            {
                if (change.PreviousValue != null)
                    Interlocked.Decrement(ref change.PreviousValue._running);
                if (change.CurrentValue != null)
                    Interlocked.Increment(ref change.CurrentValue._running);
            });

            /// <summary>Follows the delays that the work awaits.</summary>
            static readonly Delays Awaited = new Delays();

            readonly MainThread _mainThread;
            int _running;
            int _idleChecks;

            public Work(MainThread mainThread) => _mainThread = mainThread;

            /// <summary>Runs the code as a part of this work.</summary>
            public void Run(Action action) => ExecutionContext.Run(ExecutionContext.Capture(), _ =>
            {
                Current.Value = this;
                action();
            }, null);

            /// <summary>
            /// No thread runs any of it, none of its delays waits, and neither the main thread nor the thread pool
            /// has work waiting, on 20 checks in a row (a part handed from one thread to another is briefly counted nowhere).
            /// </summary>
            public bool Idle()
            {
                var idle = Volatile.Read(ref _running) == 0 && _mainThread.Idle && ThreadPool.PendingWorkItemCount == 0;
                _idleChecks = idle ? _idleChecks + 1 : 0;
                return _idleChecks >= 20;
            }

            /// <summary>
            /// A Task.Delay that a part of the work starts (a debounce, a poll) counts as one of its running parts until it ends,
            /// though no thread runs it meanwhile; the runtime's task events (TplEventSource, raised on the thread that starts or
            /// ends the delay) tell both.
            /// </summary>
            class Delays : EventListener
            {
                readonly ConcurrentDictionary<int, Work> _waiting = new ConcurrentDictionary<int, Work>();

                protected override void OnEventSourceCreated(EventSource source)
                {
                    // Keyword 8, AsyncCausalityOperation: TraceOperationBegin(TaskID, OperationName) and TraceOperationEnd(TaskID).
                    if (source.Name == "System.Threading.Tasks.TplEventSource")
                        EnableEvents(source, EventLevel.Informational, (EventKeywords)8);
                }

                protected override void OnEventWritten(EventWrittenEventArgs e)
                {
                    if (e.EventName == "TraceOperationBegin" && e.Payload[1] as string == "Task.Delay" && Current.Value is Work work && _waiting.TryAdd((int)e.Payload[0], work))
                        Interlocked.Increment(ref work._running);
                    else if (e.EventName == "TraceOperationEnd" && _waiting.TryRemove((int)e.Payload[0], out var ended))
                        Interlocked.Decrement(ref ended._running);
                }
            }
        }

        Activity Top => _stack.LastOrDefault();

        /// <summary>
        /// The app's process ends, as it does on Android after the app has quit: its main thread runs nothing more, and the
        /// app's work that still runs (its queries among it) is waited for (30 seconds at most).
        /// </summary>
        public void End()
        {
            _mainThread.End();
            for (var waiting = System.Diagnostics.Stopwatch.StartNew(); !_work.Idle() && waiting.Elapsed.TotalSeconds < 30;)
                Thread.Sleep(1);
        }

        /// <summary>Starts the launcher, then takes lines until quit, the end of the input or the last activity closing.</summary>
        public void Run()
        {
            Plugins.Device.Ask = Ask;
            Acr.UserDialogs.ProgressDialog.Forget();
            Plugins.Device.Tell = _output.WriteLine;
            var launcher = typeof(NormeTix.Droid.Application).Assembly.GetTypes()
                .Single(type => type.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
            Application.Context.StartActivity(new Intent(Application.Context, launcher));
            Settle();
            PrintScreen();
            string line;
            while (_stack.Count > 0 && (line = ReadLine()) != null && line != "quit")
            {
                try
                {
                    if (Handle(line))
                    {
                        Settle();
                        PrintScreen();
                    }
                }
                catch (Exception ex) when (ex is ArgumentException || ex is FormatException)
                {
                    _output.WriteLine(ex.Message);
                }
                catch (Exception ex)
                {
                    _output.WriteLine("[exception] " + ex);
                }
            }
        }

        string ReadLine()
        {
            if (!_echo)
                _output.Write("> ");
            var line = _input.ReadLine();
            if (_echo && line != null)
                _output.WriteLine("> " + line);
            return line?.Trim();
        }

        /// <summary>Acts on one line; true when the screen is to be printed again.</summary>
        bool Handle(string line)
        {
            var words = line.Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
            var rest = words.Length > 1 ? line.Substring(line.IndexOf(' ') + 1).Trim() : "";
            switch (words.FirstOrDefault())
            {
                case null:
                    return false;
                case "set" when words.Length > 1:
                    var (owner, property) = Member(words[1]);
                    if (property == null)
                        throw new ArgumentException("no property " + words[1]);
                    var value = Value(words.Length > 2 ? words[2] : "", property.PropertyType);
                    Do(() => property.SetValue(owner, value));
                    Settle();
                    PrintChanges();
                    return false;
                case "run" when words.Length > 1:
                    Run(words[1], words.Length > 2 ? words[2] : null);
                    return true;
                case "show" when words.Length > 1:
                    var (listOwner, list) = Member(words[1]);
                    var items = list?.GetValue(listOwner) as IEnumerable;
                    var i = 0;
                    foreach (var item in items ?? throw new ArgumentException("no collection " + words[1]))
                        _output.WriteLine($"  [{i++}] {Describe(item)}");
                    return false;
                case "answer":
                    if (!_questions.TryDequeue(out var question))
                        _output.WriteLine("No question is waiting.");
                    question?.SetResult(rest);
                    return question != null;
                case "location" when words.Length > 2:
                    var location = new MvxGeoLocation
                    {
                        Coordinates = new MvxCoordinates { Latitude = double.Parse(words[1], CultureInfo.InvariantCulture), Longitude = double.Parse(words[2], CultureInfo.InvariantCulture), Accuracy = 5 },
                        Timestamp = DateTimeOffset.Now
                    };
                    Do(() => ((MvxLocationWatcher)Mvx.IoCProvider.Resolve<IMvxLocationWatcher>()).SendLocation(location));
                    return true;
                case "push" when words.Length > 1:
                    Do(() => Plugin.FirebasePushNotification.CrossFirebasePushNotification.Receive(new Dictionary<string, object> { ["body"] = rest }));
                    return true;
                case "tap" when words.Length > 2:
                    var map = Map() ?? throw new ArgumentException("no map");
                    Do(() => map.Tap(new Android.Gms.Maps.Model.LatLng(double.Parse(words[1], CultureInfo.InvariantCulture), double.Parse(words[2], CultureInfo.InvariantCulture))));
                    return true;
                case "stroke" when words.Length > 2:
                    var canvas = Canvas() ?? throw new ArgumentException("no drawing view");
                    var points = rest.Split(' ', StringSplitOptions.RemoveEmptyEntries).Select(point => point.Split(',').Select(n => float.Parse(n, CultureInfo.InvariantCulture)).ToArray()).ToList();
                    Do(() => points.Select((point, i) => new Android.Views.MotionEvent(i == 0 ? Android.Views.MotionEventActions.Down : Android.Views.MotionEventActions.Move, point[0], point[1]))
                        .Append(new Android.Views.MotionEvent(Android.Views.MotionEventActions.Up, points[^1][0], points[^1][1])).ToList().ForEach(touch => canvas.DispatchTouchEvent(touch)));
                    return true;
                case "back":
                    Do(Top.OnBackPressed);
                    return true;
                default:
                    _output.WriteLine("set Property value | run Command [argument] | show Collection | answer [text] | location lat lon | push text | tap lat lon | stroke x,y x,y ... | back | quit");
                    return false;
            }
        }

        void Run(string name, string argument)
        {
            var (owner, property) = Member(name);
            // A screen's parts (its pages' fragments), or the screen the app opens meanwhile (when a database
            // build ends), may come a moment after it: up to 5 seconds.
            for (var waiting = System.Diagnostics.Stopwatch.StartNew(); property == null && waiting.Elapsed.TotalSeconds < 5;)
            {
                Settle();
                (owner, property) = Member(name);
            }
            // The action a control runs when it is tapped (a drop-down's populate function) runs as a command does.
            if (property?.GetValue(owner) is Func<Task> action)
            {
                Do(action, () => Context.Sent.Count > 0);
                return;
            }
            if (!(property?.GetValue(owner) is ICommand command))
                throw new ArgumentException("no command " + name);
            var type = command.GetType();
            while (type.BaseType != null && !type.IsGenericType)
                type = type.BaseType;
            var parameter = argument == null ? null : Value(argument, type.IsGenericType ? type.GetGenericArguments()[0] : typeof(string));
            if (!command.CanExecute(parameter))
                _output.WriteLine(name + " can't run now.");
            else
            {
                // A command that opens a screen and awaits its result goes on while that screen is used: a new
                // activity, or a screen shown inside this one (a fragment) whose result is awaited.
                var shown = Screens().Select(screen => screen.ViewModel).ToList();
                bool Opened()
                {
                    var opened = Screens().Select(screen => screen.ViewModel).FirstOrDefault(viewModel => viewModel != null && !shown.Contains(viewModel)
                        && viewModel.GetType().GetProperty("CloseCompletionSource")?.GetValue(viewModel) != null);
                    _awaited = opened ?? _awaited;
                    return opened != null;
                }
                Do(() => command.GetType().GetMethod("ExecuteAsync") is MethodInfo execute ? (Task)execute.Invoke(command, new[] { parameter }) : Execute(command, parameter),
                    () => Context.Sent.Count > 0 || Opened());
            }
        }

        static Task Execute(ICommand command, object parameter)
        {
            command.Execute(parameter);
            return Task.CompletedTask;
        }

        /// <summary>The screen a command opened inside the top activity (a fragment) and awaits.</summary>
        IMvxViewModel _awaited;

        /// <summary>
        /// The screens shown: the top activity's view model, then its fragments' ones (each followed by those of
        /// the fragments inside it); a screen a command opened inside it and awaits, with its parts, comes first.
        /// </summary>
        IEnumerable<(object View, IMvxViewModel ViewModel)> Screens()
        {
            if (Top == null)
                return Enumerable.Empty<(object, IMvxViewModel)>();
            var screens = Fragments((Top as FragmentActivity)?.SupportFragmentManager.Fragments).Prepend((Top, (Top as MvxActivity)?.ViewModel)).ToList();
            var awaited = Fragments(screens.Where(screen => _awaited != null && screen.ViewModel == _awaited).Select(screen => screen.View).OfType<Fragment>().ToList()).ToList();
            return awaited.Concat(screens.Except(awaited));
        }

        static IEnumerable<(object View, IMvxViewModel ViewModel)> Fragments(IList<Fragment> fragments) =>
            (fragments ?? new List<Fragment>()).SelectMany(fragment => new[] { ((object)fragment, (fragment as MvvmCross.Platforms.Android.Views.Fragments.MvxFragment)?.ViewModel) }
                .Concat(Fragments(fragment.ChildFragmentManager.Fragments)));

        /// <summary>The map on the top screen (its first map fragment's).</summary>
        Android.Gms.Maps.GoogleMap Map()
        {
            var ready = new MapReady();
            Screens().Select(screen => screen.View).OfType<Android.Gms.Maps.SupportMapFragment>().FirstOrDefault()?.GetMapAsync(ready);
            return ready.Map;
        }

        class MapReady : Java.Lang.Object, Android.Gms.Maps.IOnMapReadyCallback
        {
            public Android.Gms.Maps.GoogleMap Map { get; private set; }

            public void OnMapReady(Android.Gms.Maps.GoogleMap googleMap) => Map = googleMap;
        }

        /// <summary>The drawing view (a Skia canvas) on the top screen, under its activity's content view or a fragment's view.</summary>
        SkiaSharp.Views.Android.SKCanvasView Canvas() =>
            Screens().Select(screen => screen.View is Activity activity ? activity.FindViewById(Android.Resource.Id.Content) : (screen.View as Fragment)?.View)
                .SelectMany(Descendants).OfType<SkiaSharp.Views.Android.SKCanvasView>().FirstOrDefault();

        static IEnumerable<Android.Views.View> Descendants(Android.Views.View view) =>
            view == null ? Enumerable.Empty<Android.Views.View>() : view.Views.SelectMany(Descendants).Prepend(view);

        /// <summary>The app's own public properties of a view model (commands among them).</summary>
        static IEnumerable<PropertyInfo> Properties(object viewModel) => viewModel == null ? Enumerable.Empty<PropertyInfo>() :
            viewModel.GetType().GetProperties().Where(p => p.GetIndexParameters().Length == 0 && p.DeclaringType.Assembly != typeof(MvxViewModel).Assembly).OrderBy(p => p.Name);

        PropertyInfo Property(string name) => Screens().SelectMany(screen => Properties(screen.ViewModel)).FirstOrDefault(p => p.Name == name);

        object Owner(PropertyInfo property) => Screens().Select(screen => screen.ViewModel).First(vm => vm != null && property.DeclaringType.IsInstanceOfType(vm));

        /// <summary>
        /// A property of the screen, or one reached from it by a path such as Collection[i].Property or
        /// Property.Collection[i].Command (a control on a row of a list, or on a part of the screen), with its owner.
        /// </summary>
        (object Owner, PropertyInfo Property) Member(string path)
        {
            var names = path.Split('.');
            var first = Property(Regex.Replace(names[0], @"\[\d+\]$", ""));
            object owner = first == null ? null : Owner(first);
            for (var i = 0; i < names.Length - 1 && owner != null; i++)
            {
                var step = Regex.Match(names[i], @"^(\w+)(?:\[(\d+)\])?$");
                owner = owner.GetType().GetProperty(step.Groups[1].Value)?.GetValue(owner);
                if (step.Groups[2].Success)
                    owner = (owner as IEnumerable)?.Cast<object>().ElementAtOrDefault(int.Parse(step.Groups[2].Value));
            }
            return names.Length == 1 ? (owner, first) : (owner, owner?.GetType().GetProperty(names[^1]));
        }

        /// <summary>The text typed, as the given type; a path (Collection[i], Collection[i].Property[j]) is the object it names.</summary>
        object Value(string text, Type type)
        {
            var path = Regex.Match(text, @"^(\w[\w\[\].]*?)(?:\[(\d+)\])?$");
            if (path.Success && (path.Groups[2].Success || text.Contains('.')) && Member(path.Groups[1].Value) is (object owner, PropertyInfo property) && property != null)
            {
                var value = property.GetValue(owner);
                return path.Groups[2].Success ? ((IEnumerable)value).Cast<object>().ElementAt(int.Parse(path.Groups[2].Value)) : value;
            }
            if (text == "null")
                return null;
            return TypeDescriptor.GetConverter(Nullable.GetUnderlyingType(type) ?? type).ConvertFromInvariantString(text);
        }

        /// <summary>The top screen as text: each view with its view model, properties and commands.</summary>
        List<string> Lines()
        {
            var lines = new List<string>();
            if (Top == null)
                lines.Add("The app has closed.");
            foreach (var (view, viewModel) in Screens())
            {
                lines.Add($"== {view?.GetType().Name}{(viewModel == null ? "" : " (" + viewModel.GetType().Name + ")")}");
                var properties = Properties(viewModel).ToList();
                lines.AddRange(properties.Where(p => !typeof(ICommand).IsAssignableFrom(p.PropertyType)).Select(p => $"  {p.Name} = {Show(Get(p, viewModel))}"));
                var commands = properties.Where(p => typeof(ICommand).IsAssignableFrom(p.PropertyType)).Select(p => p.Name).ToList();
                if (commands.Count > 0)
                    lines.Add("  commands: " + string.Join(", ", commands));
            }
            return lines;
        }

        List<string> _printed = new List<string>();

        void PrintScreen()
        {
            Do(() => _printed = Lines());
            _printed.ForEach(_output.WriteLine);
        }

        /// <summary>What changed on the screen since it was printed.</summary>
        void PrintChanges()
        {
            List<string> lines = null;
            Do(() => lines = Lines());
            lines.Except(_printed).ToList().ForEach(_output.WriteLine);
            _printed = lines;
        }

        static object Get(PropertyInfo property, object owner)
        {
            try
            {
                return property.GetValue(owner);
            }
            catch (TargetInvocationException ex)
            {
                return "<" + ex.InnerException?.GetType().Name + ">";
            }
        }

        static string Show(object value) => value switch
        {
            null => "null",
            string text => "\"" + text + "\"",
            IEnumerable items => items.Cast<object>().Count() + " items",
            _ => Convert.ToString(value, CultureInfo.InvariantCulture)
        };

        /// <summary>An item's own text, else its plain properties.</summary>
        static string Describe(object item)
        {
            var text = item?.ToString();
            if (item == null || text != item.GetType().ToString())
                return text ?? "null";
            return string.Join(", ", item.GetType().GetProperties()
                .Where(p => p.GetIndexParameters().Length == 0 && (p.PropertyType.IsPrimitive || p.PropertyType.IsEnum || p.PropertyType == typeof(string) || p.PropertyType == typeof(DateTime) || Nullable.GetUnderlyingType(p.PropertyType) != null))
                .Select(p => p.Name + "=" + Show(Get(p, item))));
        }

        /// <summary>
        /// Runs the app's code on the main thread and waits for it, taking answers to its questions
        /// meanwhile; when opened says a screen was asked for, the code goes on without being waited for.
        /// </summary>
        void Do(Action action) => Do(() =>
        {
            action();
            return Task.CompletedTask;
        });

        void Do(Func<Task> action, Func<bool> opened = null)
        {
            var started = new TaskCompletionSource<Task>();
            _mainThread.Post(_ =>
            {
                try
                {
                    _work.Run(() => started.SetResult(action()));
                }
                catch (Exception ex)
                {
                    started.SetException(ex);
                }
            }, null);
            var task = started.Task.Unwrap();
            Wait(task, opened);
            // What that code left for the main thread's next turns (fragment transactions) is done too.
            var turn = new TaskCompletionSource<bool>();
            _mainThread.Post(_ => turn.SetResult(true), null);
            Wait(turn.Task);
            if (task.IsCompleted)
                task.GetAwaiter().GetResult();
            else
                task.ContinueWith(t => _output.WriteLine("[exception] " + t.Exception.InnerException), TaskContinuationOptions.OnlyOnFaulted);
        }

        void Wait(Task task, Func<bool> opened = null)
        {
            // A screen asked for is looked for every millisecond: Android starts it before the app's
            // work that comes back later (a view model's Initialize awaiting its data meanwhile).
            while (Task.WaitAny(new[] { task }, opened == null ? 50 : 1) < 0 && opened?.Invoke() != true)
            {
                if (_questions.IsEmpty)
                    continue;
                var line = ReadLine();
                if (line == null || line.StartsWith("answer"))
                    Handle(line ?? "answer");
                else
                    _output.WriteLine("A question is waiting: answer [text]");
            }
        }

        string Ask(string question)
        {
            var answer = new TaskCompletionSource<string>(TaskCreationOptions.RunContinuationsAsynchronously);
            _questions.Enqueue(answer);
            _output.WriteLine("? " + question);
            var text = answer.Task.Result;
            return text == "" ? null : text;
        }

        /// <summary>
        /// Acts on what the app asked for until it is quiet: the activities it started are made and
        /// shown, the finished ones destroyed, and the top view model's Initialize is waited for (until
        /// it opens another screen), as is a screen whose view model says IsBusy, a loading dialog
        /// that is up or the app's work going on (for 30 seconds at most).
        /// </summary>
        void Settle()
        {
            var settling = System.Diagnostics.Stopwatch.StartNew();
            for (var quiet = 0; quiet < 10;)
            {
                var changed = false;
                while (Context.Sent.Count > 0)
                {
                    var intent = Context.Sent[0];
                    Context.Sent.RemoveAt(0);
                    if (intent.ActivityType == null)
                        _output.WriteLine($"[intent] {intent.Action} {intent.Data}");
                    else
                        Open(intent);
                    changed = true;
                }
                foreach (var finished in _stack.Where(activity => activity.IsFinishing).ToList())
                {
                    Close(finished);
                    changed = true;
                }
                var initialize = Screens().Select(screen => screen.ViewModel?.InitializeTask?.Task).FirstOrDefault(task => task != null && !task.IsCompleted);
                if (initialize != null)
                {
                    Wait(initialize, () => Context.Sent.Count > 0);
                    changed = true;
                }
                else if (Screens().Any(screen => screen.ViewModel?.GetType().GetProperty("IsBusy")?.GetValue(screen.ViewModel) is true) || (Acr.UserDialogs.ProgressDialog.Showing > 0 && settling.Elapsed.TotalSeconds < 30))
                {
                    Wait(Task.Delay(250));
                    PrintChanges();
                    changed = true;
                }
                else if (!_work.Idle() && settling.Elapsed.TotalSeconds < 30)
                {
                    // The app's work goes on (its questions are answered meanwhile, so that what an answer sets off is waited
                    // for too), while the screens it asks for are opened and the ones it finishes closed, as Android does
                    // between the app's turns on the main thread.
                    Wait(new TaskCompletionSource<bool>().Task, () => _work.Idle() || Context.Sent.Count > 0 || _stack.Any(activity => activity.IsFinishing));
                    changed = true;
                }
                quiet = changed ? 0 : quiet + 1;
                if (!changed)
                    Thread.Sleep(50);
            }
        }

        void Open(Intent intent)
        {
            var below = Top;
            var activity = (Activity)Activator.CreateInstance(intent.ActivityType);
            activity.Intent = intent;
            Lifecycle(() =>
            {
                if (below != null)
                {
                    _instrumentation.CallActivityOnPause(below);
                    _instrumentation.CallActivityOnStop(below);
                }
                _stack.Add(activity);
                _instrumentation.CallActivityOnCreate(activity, null);
                _instrumentation.CallActivityOnStart(activity);
                _instrumentation.CallActivityOnResume(activity);
                if (below?.GetType().GetCustomAttribute<ActivityAttribute>()?.NoHistory == true)
                    below.Finish();
            });
        }

        void Close(Activity activity)
        {
            var top = activity == Top;
            Lifecycle(() =>
            {
                if (top)
                {
                    _instrumentation.CallActivityOnPause(activity);
                    _instrumentation.CallActivityOnStop(activity);
                }
                _instrumentation.CallActivityOnDestroy(activity);
                _stack.Remove(activity);
                if (top && Top != null)
                {
                    _instrumentation.CallActivityOnStart(Top);
                    _instrumentation.CallActivityOnResume(Top);
                }
            });
        }

        /// <summary>
        /// A lifecycle step that fails is reported; the activity stays as far as it got. The
        /// current-activity plugin then follows the top activity, as its lifecycle callbacks would.
        /// </summary>
        void Lifecycle(Action step)
        {
            try
            {
                Do(step);
            }
            catch (Exception ex)
            {
                _output.WriteLine("[exception] " + ex);
            }
            Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity = Top;
        }
    }
}
