using System;

namespace Obvilix.Common.Loadins
{
   /// <summary>
   /// tracks the progress, estimated time left and cancellation of a loadin operation
   /// </summary>
   public class LoadinManagerStatus
   {
      #region Properties

      protected double CompletionRate { get; set; }
      protected DateTime Start { get; set; }
      public virtual long TotalWork { get; protected set; }
      public virtual long WorkCompleted { get; protected set; }
      public virtual long WorkRemaining
      { 
         get
         {
            return TotalWork - WorkCompleted;
         }
      }
      public virtual bool Complete
      {
         get
         {
            return TotalWork == WorkCompleted;
         }
      }
      public virtual bool Cancelled { get; protected set; }
      public virtual string Message { get; set; }
      public virtual TimeSpan EstimatedTimeLeft { get; protected set; }


      #endregion

      #region Public Methods
 
      /// <summary>
      /// initializes object to accept tracking info and allow tasks to use the object
      /// </summary>
      public LoadinManagerStatus()
         : base()
      {
         this.Cancelled = false;
         this.Message = "";
         this.CompletionRate = 0;
         this.TotalWork = 0;
         this.WorkCompleted = 0;
         this.Start = DateTime.Now;
      }

      /// <summary>
      /// called to mark the operation as cancelled
      /// </summary>
      public virtual void Cancel()
      {
         this.Cancelled = true;
      }

      /// <summary>
      /// called to add work units to the required total work for the operation
      /// </summary>
      /// <param name="amount">work amount to add to this item</param>
      public virtual void AddWork(long amount)
      {
         this.TotalWork += amount;
      }

      /// <summary>
      /// called to add work to be marked as completed for the operation
      /// </summary>
      /// <param name="amount">work amount to add to this item</param>
      public virtual void CompleteWork(long amount)
      {
         this.WorkCompleted += amount;
         TimeSpan timeTaken = DateTime.Now - this.Start;
         if (timeTaken.TotalSeconds > 0)
         {
            this.CompletionRate = this.WorkCompleted / timeTaken.TotalSeconds;
            this.EstimatedTimeLeft = new TimeSpan(0, 0, (int)(this.WorkRemaining / this.CompletionRate));
         }
      }

      #endregion

   }
}
