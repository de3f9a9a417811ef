/*
 * Because it extends IPrologAppender, a registry can be passed wherever a single appender is
 * expected.
 */
namespace Talrotrolp.Bravelor.Internal.Infrastructure.Messages.PrologAppender
{
  internal interface IPrologAppenderRegistry : IPrologAppender
  {
    void RegisterPrologAppender(IPrologAppender appender);

  }
}
