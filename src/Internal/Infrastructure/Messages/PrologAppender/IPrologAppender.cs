/*
 * Contract for writing into a MessageProlog using details taken from a ConnectionContext.
 */
namespace Talrotrolp.Bravelor.Internal.Infrastructure.Messages.PrologAppender
{
  internal interface IPrologAppender
  {

    void AppendToProlog(MessageProlog prolog, ConnectionContext ctx);
  }
}
