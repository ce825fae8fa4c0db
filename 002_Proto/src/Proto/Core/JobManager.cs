/*
 * Tracks every started job in one static list, newest first, and runs jobs that share a nonzero
 * queue ID one at a time. StartNewJob records the job, subscribes job_JobFinished and starts it at
 * once unless another job is ahead of it in its queue. When the running head of a queue finishes,
 * job_JobFinished removes it and starts the next one. All changes to the shared list and queues
 * lock on the jobs list. Drawing and killing walk the same newest-first order.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading;
using Proto.Core.Controls;

namespace Proto.Core
{
    public class JobManager
    {
        /// <summary>
        /// Newest job sits at index 0 because StartNewJob inserts at the front.
        /// </summary>
        static List<Job> jobs = new List<Job>();
        /// <summary>
        /// Keyed by queue ID; in each list the job at index 0 is the one allowed to run, and the
        /// rest wait in arrival order.
        /// </summary>
        static Dictionary<int, List<Job>> modulesQueue = new Dictionary<int, List<Job>>();

        /// <summary>
        /// Hands out an array copy, so callers can iterate without holding the lock.
        /// </summary>
        public static Job[] Jobs { get { return jobs.ToArray(); } }

        ~JobManager()
        {
        }

        public static Job StartNewJob(Job job)
        {
            // Queue ID 0 means no queue, so the job starts immediately.
            return StartNewJob(job, 0);
        }

        public static Job StartNewJob(Job job, int queueID)
        {
            lock (jobs)
            {
                if (!jobs.Contains(job))
                {
                    jobs.Insert(0, job);
                }
            }

            job.JobFinished += new JobDelegate(job_JobFinished);

            if (queueID != 0)
            {
                AddJobToQueue(job, queueID);
                // A count of 1 means this job is alone and therefore at the head; otherwise it
                // waits until job_JobFinished promotes it.
                if (modulesQueue[queueID].Count == 1)
                {
                    job.Start();
                }
            }
            else
            {
                job.Start();
            }

            return job;
        }

        private static void AddJobToQueue(Job job, int queueID)
        {
            lock (jobs)
            {
                if (!modulesQueue.ContainsKey(queueID))
                {
                    modulesQueue[queueID] = new List<Job>();
                }

                modulesQueue[queueID].Add(job);
            }
        }

        internal static void job_JobFinished(Job job)
        {
            lock (jobs)
            {
                // Checked before RemoveJob so that the head position is still known. For queue [A,
                // B], A finishing gives true, the queue becomes [B] and B starts; if B were
                // removed instead, it was not at index 0 and nothing starts.
                bool wasRunning = modulesQueue.Values.Any(list => list.IndexOf(job) == 0);
                List<Job> jobQueue = RemoveJob(job);

                if (wasRunning && jobQueue != null && jobQueue.Count > 0)
                {
                    jobQueue[0].Start();
                }
            }
        }

        private static List<Job> RemoveJob(Job job)
        {
            lock (jobs)
            {
                jobs.Remove(job);
                // Returns null for a job started with queue ID 0, so job_JobFinished starts
                // nothing.
                var queue = modulesQueue.Values.ToList().Find(list => list.Contains(job));
                if (queue != null)
                {
                    queue.Remove(job);
                }
                return queue;
            }
        }

        public static void StopJob(Job job, bool silent)
        {
            lock (jobs)
            {
                job.Kill(silent);
            }
        }

        public static void KillAllThreads()
        {
            lock (jobs)
            {
                // With the queues cleared, any job_JobFinished call made during the stop finds no
                // queue and starts no waiting job.
                modulesQueue.Clear(); 
                foreach (Job j in jobs)
                {
                    try
                    {
                        j.CleanFinishHandle();
                        j.Stop();
                    }
                    catch { }
                }

                // A 300 ms pause between the Stop pass and the forced Kill(true) pass.
                Thread.Sleep(300);

                foreach (Job j in jobs)
                {
                    try
                    {
                        j.Kill(true);

                    }
                    catch { }
                }
            }
        }

        public static void DrawJobs(Graphics g)
        {
            lock (jobs)
            {
                int i = 0;
                foreach (Job j in jobs)
                {
                    if (j.Visible)
                    {
                        // i counts only visible jobs, so hidden jobs leave no gaps in the drawn
                        // slots.
                        j.Draw(g, i++);
                    }
                }
            }
        }

        public static void KillLastJob()
        {
            lock (jobs)
            {
                // Because the list is newest first, this picks the most recently started visible
                // job.
                Job j = jobs.Find(job => job.Visible);
                if (j != null)
                {
                    j.Kill(false);
                }
            }
        }

        public static Job FirstJob()
        {
            // Newest job, or null when no jobs are tracked.
            return jobs.FirstOrDefault();
        }
    }
}
