// Stand-in for the machine-simulation host that loads the viewlet: a plain in-memory host, not the
// real one. Its project service keeps the viewlet's data inside a project file (a zip archive, one
// entry a storage and file); one simulated PLC bit image is shared by the OA command, data
// dictionary and change-driven read services. SetOutput plays the PLC program, RunCycle the host's
// cycle.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text.RegularExpressions;
using Siemens.VirtualCommisioning.Utilities;
using Siemens.VirtualCommisioning.Utilities.Interfaces;
using Siemens.VirtualPlatform.Middleware.Interfaces;
using Siemens.VirtualPlatform.Middleware.Interfaces.Internal;

namespace VMxHostStandIn
{
    public sealed class VMxHostServiceProvider : IMWServiceProvider
    {
        private readonly VMxHostPlc _plc = new VMxHostPlc();

        public VMxHostServiceProvider(string projectFilePath)
        {
            ProjectService = new VMxHostProjectService(projectFilePath);
        }

        public IMWProjectService ProjectService { get; }

        public IMWChangedDrivenReadService ChangedDrivenReadService => _plc;

        public IVMxOACommandServiceV1 OACommandService => _plc;

        public IVMxOADataDictionaryAccessServiceV1 DataDictionaryAccessService => _plc;

        /// <summary>
        /// Sets a bit of the PLC image as the PLC program would, for example "PLC.%Q16.4".
        /// </summary>
        public void SetOutput(string symbolName, bool value) => _plc.SetOutput(symbolName, value);

        /// <summary>
        /// The host's cycle: every job takes the value written for its ID into the PLC image.
        /// </summary>
        public void RunCycle() => _plc.RunCycle();
    }

    public sealed class VMxHostDispatcher : IVCDispatcher
    {
    }

    public sealed class VMxHostEventArgs : EventArgs, IVMxEventArgsV1
    {
        public VMxHostEventArgs(VMxEventTypeEnum eventType, uint lParam = 0)
        {
            Event = new VMxEventV1 { EventType = eventType, LParam = lParam };
        }

        public VMxEventV1 Event { get; }
    }

    public sealed class VMxHostProjectService : IMWProjectService
    {
        private readonly string _projectFilePath;

        public VMxHostProjectService(string projectFilePath)
        {
            _projectFilePath = projectFilePath;
        }

        public bool IsDirty { get; private set; }

        public string GetProjectFilePath() => _projectFilePath;

        public string GetShadowProjectFilePath() => _projectFilePath;

        public void MarkProjectAsDirty() => IsDirty = true;

        public bool WriteIOSimulationData(string projectFilePath, string storageName, string fileName, string text)
        {
            try
            {
                using (ZipArchive project = ZipFile.Open(projectFilePath, ZipArchiveMode.Update))
                {
                    string entryName = storageName + "/" + fileName;
                    project.GetEntry(entryName)?.Delete();
                    using (StreamWriter writer = new StreamWriter(project.CreateEntry(entryName).Open()))
                    {
                        writer.Write(text);
                    }
                }
                return true;
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
            {
                return false;
            }
        }

        public IVCResult<string> ReadIOSimulationData(string projectFilePath, string storageName, string fileName)
        {
            try
            {
                using (ZipArchive project = ZipFile.OpenRead(projectFilePath))
                {
                    ZipArchiveEntry entry = project.GetEntry(storageName + "/" + fileName);
                    if (entry == null)
                    {
                        return new VCResult<string>();
                    }
                    using (StreamReader reader = new StreamReader(entry.Open()))
                    {
                        return new VCResult<string>(reader.ReadToEnd(), true);
                    }
                }
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
            {
                return new VCResult<string>();
            }
        }
    }

    /// <summary>
    /// The simulated PLC: one bit image, addressed by the symbols "PLC.%&lt;I|E|Q|A&gt;&lt;byte&gt;.&lt;bit&gt;",
    /// E naming the same bits as I and A the same as Q. Each bit has one stable nonzero ID.
    /// </summary>
    internal sealed class VMxHostPlc : IVMxOACommandServiceV1, IVMxOADataDictionaryAccessServiceV1, IMWChangedDrivenReadService
    {
        private const uint BitsPerArea = 32768 * 8;
        private static readonly Regex BitSymbol = new Regex(@"^PLC\.%([IEQA])([0-9]{1,5})\.([0-7])$");

        private readonly object _lock = new object();
        private readonly Dictionary<uint, bool> _image = new Dictionary<uint, bool>();
        private readonly Dictionary<uint, bool> _written = new Dictionary<uint, bool>();
        private readonly Dictionary<string, (ulong ByteSize, List<uint> Jobs)> _jobLists = new Dictionary<string, (ulong, List<uint>)>();
        private readonly Dictionary<int, (HashSet<uint> Monitored, HashSet<uint> Changed)> _participants = new Dictionary<int, (HashSet<uint>, HashSet<uint>)>();
        private int _lastParticipantId;

        public IVCResult<uint> GetSymbolID(string symbolName)
        {
            Match match = BitSymbol.Match(symbolName ?? string.Empty);
            uint byteNumber = match.Success ? uint.Parse(match.Groups[2].Value) : 0;
            if (!match.Success || byteNumber >= 32768)
            {
                return new VCResult<uint>();
            }
            uint area = (match.Groups[1].Value == "Q" || match.Groups[1].Value == "A") ? BitsPerArea : 0;
            return new VCResult<uint>(1 + area + byteNumber * 8 + uint.Parse(match.Groups[3].Value), true);
        }

        public bool WriteValue(uint id, object value)
        {
            if (!IsKnown(id) || !(value is bool bit))
            {
                return false;
            }
            lock (_lock)
            {
                _written[id] = bit;
            }
            return true;
        }

        public IVCResult<object> ReadValue(uint id)
        {
            if (!IsKnown(id))
            {
                return new VCResult<object>();
            }
            lock (_lock)
            {
                return new VCResult<object>(_image.TryGetValue(id, out bool bit) && bit, true);
            }
        }

        public bool CreateJobList(string jobListName, ulong byteSize)
        {
            lock (_lock)
            {
                return _jobLists.TryAdd(jobListName, (byteSize, new List<uint>()));
            }
        }

        public bool DeleteJobList(string jobListName)
        {
            lock (_lock)
            {
                return _jobLists.Remove(jobListName);
            }
        }

        /// <summary>
        /// Refuses IDs it does not know and jobs that do not fit: each ID takes 4 bytes of the list.
        /// </summary>
        public bool InsertJobs(string jobListName, uint[] ids)
        {
            lock (_lock)
            {
                if (ids == null || !_jobLists.TryGetValue(jobListName, out var jobList) || !ids.All(IsKnown)
                    || (ulong)(jobList.Jobs.Count + ids.Length) * 4 > jobList.ByteSize)
                {
                    return false;
                }
                jobList.Jobs.AddRange(ids);
                return true;
            }
        }

        public IVCResult<int> RegisterMonitoringElements(string moduleName, IEnumerable<string> symbolNames)
        {
            List<IVCResult<uint>> ids = symbolNames.Select(GetSymbolID).ToList();
            if (ids.Any(id => !id.Succeeded))
            {
                return new VCResult<int>();
            }
            lock (_lock)
            {
                _participants[++_lastParticipantId] = (new HashSet<uint>(ids.Select(id => id.Value)), new HashSet<uint>());
                return new VCResult<int>(_lastParticipantId, true);
            }
        }

        public void UnregisterMonitoringDictIDs(int participantId)
        {
            lock (_lock)
            {
                _participants.Remove(participantId);
            }
        }

        public IVCResult<int> GetMonitoringDictID(string moduleName, string symbolName)
        {
            IVCResult<uint> id = GetSymbolID(symbolName);
            return id.Succeeded ? new VCResult<int>((int)id.Value, true) : new VCResult<int>();
        }

        public IList<int> GetChangedDictIDs(int participantId)
        {
            lock (_lock)
            {
                if (!_participants.TryGetValue(participantId, out var participant))
                {
                    return new List<int>();
                }
                List<int> changed = participant.Changed.Select(id => (int)id).ToList();
                participant.Changed.Clear();
                return changed;
            }
        }

        public void SetOutput(string symbolName, bool value)
        {
            IVCResult<uint> id = GetSymbolID(symbolName);
            if (!id.Succeeded)
            {
                throw new ArgumentException("Unknown PLC symbol " + symbolName, nameof(symbolName));
            }
            lock (_lock)
            {
                SetBit(id.Value, value);
            }
        }

        public void RunCycle()
        {
            lock (_lock)
            {
                foreach (var jobList in _jobLists.Values)
                {
                    foreach (uint id in jobList.Jobs.Where(_written.ContainsKey))
                    {
                        SetBit(id, _written[id]);
                    }
                    jobList.Jobs.Clear();
                }
            }
        }

        private static bool IsKnown(uint id) => id >= 1 && id <= 2 * BitsPerArea;

        private void SetBit(uint id, bool value)
        {
            if ((_image.TryGetValue(id, out bool old) && old) == value)
            {
                return;
            }
            _image[id] = value;
            foreach (var participant in _participants.Values.Where(p => p.Monitored.Contains(id)))
            {
                participant.Changed.Add(id);
            }
        }
    }
}
