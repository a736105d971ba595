using System;
using System.Collections.Generic;
using System.Collections;
using System.Threading;

namespace CyleNor.Core.AsyncSubsystem
{
    /****************************************************************************************/
    /* _Commands:                                                                           */
    /*          Array List, container of all command objects                                */
    /* _QueueEvent:                                                                         */
    /*          Synchronisation object to wakeup the command queue on AddTail command       */
    /*                                                                                      */
    /* CommandQueue: Contructor                                                             */
    /*          Initializes the command list and the sychronisation object                  */
    /* AddTail:                                                                             */
    /*          Allows to add a new command in the tail                                     */
    /*          The signal object is set to signalled to wakeup the command queue if it     */
    /*          is not suspended                                                            */
    /* IsUniq:                                                                              */
    /*          Verify if the command is already in the command queue                       */
    /*          Unique command is typically command that are sent in a periodical way       */
    /*          such as a command for ">BLCH"                                               */
    /* RemoveHead:                                                                          */
    /*          Remove the head of the command queue, if the command queue is empty the     */
    /*          sychronisation object is reseted to wait on the next command                */
    /* SkipCommand:                                                                         */
    /*          Allows to remove a specific command in the command queue                    */
    /* GetEvent:                                                                            */
    /*          Function to synchronization the command queue and the main loop (Traffic    */
    /*          controller)                                                                 */
    /* Flush:                                                                               */
    /*          Remove all command present in the command queue, if queue empty the         */
    /*          sychronisation object is reseted to wait on the next command                */
    /* Resume/Suspend:                                                                      */
    /*          Used to enable or disable the command queue depending of the priority       */
    /*                                                                                      */
    /****************************************************************************************/
    class CommandQueue
    {
        ArrayList _Commands;
        ManualResetEvent _QueueEvent;
        bool _Suspended = false;
        EAsyncCallQueue _QueueType;

        public CommandQueue(EAsyncCallQueue queueType)
        {
            _QueueType = queueType;
            _Commands = new ArrayList();
            _QueueEvent = new ManualResetEvent(false);
        }

        public void AddTail(Command command, bool uniqCommand)
        {
            lock (this)
            {
                if ((!uniqCommand) || IsUniq(command))
                {
                    _Commands.Add(command);

                    if (!_Suspended)
                    {
                        _QueueEvent.Set();
                    }
                }
            }
        }

        /// <summary>
        /// Check if the only instance of the specified command in the command queue
        /// (Note: If the command queue is empty then this fonction return true)
        /// </summary>
        /// <param name="command"></param>
        /// <returns></returns>
        private bool IsUniq(Command command)
        {
            Type cmdType = command.GetType();
            for (int i = 0; i < _Commands.Count; i++)
            {
                if (((Command)_Commands[i]).GetType().Equals(cmdType))
                {
                    return false;
                }
            }
            return true;
        }

        public Command RemoveHead()
        {
            Command command;
            lock (this)
            {
                if (_Commands.Count == 0)
                {
                    _QueueEvent.Reset();
                    return null;
                }

                if (_Commands.Count == 1)
                    _QueueEvent.Reset();

                command = (Command)_Commands[0];
                _Commands.RemoveAt(0);
            }
            return command;
        }

        public void SkipCommand(Type commandType)
        {
            lock (this)
            {
                bool flush;

                do
                {
                    flush = false;

                    for (int i = 0; i < _Commands.Count; i++)
                    {
                        if (((Command)_Commands[i]).GetType().Equals(commandType))
                        {
                            _Commands.RemoveAt(i);
                            flush = true;
                            break;
                        }
                    }
                }
                while (flush);

                if (_Commands.Count == 0)
                {
                    _QueueEvent.Reset();
                }
            }
        }

        public ManualResetEvent GetEvent()
        {
            return _QueueEvent;
        }

        public void Flush()
        {
            lock (this)
            {
                _Suspended = false;
                _Commands.Clear();
                _QueueEvent.Reset();
            }
        }

        public void Resume()
        {
            lock (this)
            {
                _Suspended = false;
                if (_Commands.Count > 0)
                {
                    _QueueEvent.Set();
                }
            }
        }

        public void Suspend()
        {
            lock (this)
            {
                _Suspended = true;
                _QueueEvent.Reset();
            }
        }
    }
}
