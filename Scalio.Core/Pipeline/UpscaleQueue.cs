using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Scalio.Core.Diagnostics;

namespace Scalio.Core.Pipeline;

/// <summary>
/// FIFO ilerlemeli queue yürütücüsü. İşler <see cref="Enqueue"/> edildiğinde Queued olarak kaydedilir,
/// <see cref="RunAsync"/> çağrılınca sırayla Processing → Completed/Failed/Cancelled akışıyla
/// işlenir. İş başına/genel iptal <see cref="CancelJob"/>/<see cref="CancelAll"/> ile desteklenir;
/// sırası geldiğinde iptal edilmiş olan bir iş işlenmeden Cancelled olarak işaretlenir.
/// </summary>
public sealed class UpscaleQueue
{
    private readonly UpscalePipeline _pipeline;
    private readonly List<Entry> _entries = new();
    private readonly object _lock = new();

    public UpscaleQueue(UpscalePipeline pipeline)
    {
        _pipeline = pipeline;
    }

    public event EventHandler<JobStatusChangedEventArgs>? StatusChanged;

    public event EventHandler<QueueProgress>? ProgressChanged;

    public Guid Enqueue(UpscaleJob job)
    {
        var entry = new Entry(Guid.NewGuid(), job);
        lock (_lock)
        {
            _entries.Add(entry);
        }
        Raise(entry, JobStatus.Queued);
        return entry.Id;
    }

    public void CancelJob(Guid jobId)
    {
        // An unknown id is ignored. Cancelling a job that is already done has no effect.
        lock (_lock)
        {
            _entries.Find(e => e.Id == jobId)?.Cts.Cancel();
        }
    }

    public void CancelAll()
    {
        // This cancels only jobs already in the list; jobs added later can still run.
        lock (_lock)
        {
            foreach (var entry in _entries)
            {
                entry.Cts.Cancel();
            }
        }
    }

    public async Task RunAsync(CancellationToken cancellationToken = default)
    {
        // Only the jobs still queued at the start are run, from a copy: finished jobs are never
        // run again, and jobs added while the loop runs wait for the next run.
        List<Entry> queued;
        lock (_lock)
        {
            queued = _entries.FindAll(e => e.Status == JobStatus.Queued);
        }
        var total = queued.Count;
        var completed = 0;

        foreach (var entry in queued)
        {
            // The job's token is linked with the caller's token, so either one stops the job; a
            // fresh linked source is made and disposed for each job.
            using var linked = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, entry.Cts.Token);
            // A job already cancelled when its turn comes is never started and is reported as
            // Cancelled.
            if (linked.IsCancellationRequested)
            {
                Raise(entry, JobStatus.Cancelled);
            }
            else
            {
                Raise(entry, JobStatus.Processing);
                try
                {
                    var result = await _pipeline.RunAsync(entry.Job, linked.Token).ConfigureAwait(false);
                    Raise(entry, JobStatus.Completed, result: result);
                }
                catch (OperationCanceledException)
                {
                    Raise(entry, JobStatus.Cancelled);
                }
                catch (Exception ex)
                {
                    ScalioLog.Error("UpscaleQueue", "iş başarısız oldu", ex);
                    Raise(entry, JobStatus.Failed, error: ex.Message);
                }
            }

            // Progress counts every finished job, whether it succeeded, failed or was cancelled,
            // so Completed reaches Total.
            completed++;
            ProgressChanged?.Invoke(this, new QueueProgress(total, completed));
        }
    }

    /// <summary>
    /// Status is set before the event fires, so handlers always see the updated status.
    /// </summary>
    private void Raise(Entry entry, JobStatus status, string? error = null, UpscaleResult? result = null)
    {
        entry.Status = status;
        StatusChanged?.Invoke(this, new JobStatusChangedEventArgs
        {
            JobId = entry.Id,
            Job = entry.Job,
            Status = status,
            Error = error,
            Result = result,
        });
    }

    /// <summary>Kuyruğa eklenmiş bir iş ile (bu sınıfa özel) iptal token'ı (<see cref="Cts"/>).</summary>
    private sealed class Entry
    {
        public Entry(Guid id, UpscaleJob job)
        {
            Id = id;
            Job = job;
            Cts = new CancellationTokenSource();
        }

        public Guid Id { get; }
        public UpscaleJob Job { get; }
        public JobStatus Status { get; set; }
        public CancellationTokenSource Cts { get; }
    }
}
