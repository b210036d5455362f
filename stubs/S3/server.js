// stubs/S3: the stand-in for Amazon S3 is npm s3rver (installed by stubs/start.sh). This starts it on
// 127.0.0.1 with the buckets named, and adds what it lacks: a PutObject body sent in aws-chunked
// encoding (x-amz-content-sha256: STREAMING-..., as the AWS SDK for .NET sends it over http) is
// decoded to the object's bytes before s3rver stores it.
//
// Usage: node server.js DATA-DIR PORT [BUCKET ...]
const S3rver = require('s3rver');
const { Transform } = require('stream');

const [directory, port, ...buckets] = process.argv.slice(2);

// <hex size>;chunk-signature=...\r\n<data>\r\n ... 0;chunk-signature=...\r\n[trailers]\r\n
function dechunk() {
  let pending = Buffer.alloc(0), remaining = -1, done = false;
  return new Transform({
    transform(data, encoding, callback) {
      pending = Buffer.concat([pending, data]);
      while (!done) {
        if (remaining < 0) {
          const eol = pending.indexOf('\r\n');
          if (eol < 0) break;
          remaining = parseInt(pending.slice(0, eol).toString().split(';')[0], 16);
          pending = pending.slice(eol + 2);
          if (remaining === 0) done = true;
        } else {
          if (pending.length < remaining + 2) break;
          this.push(pending.slice(0, remaining));
          pending = pending.slice(remaining + 2);
          remaining = -1;
        }
      }
      callback();
    },
  });
}

const server = new S3rver({
  address: '127.0.0.1',
  port: Number(port),
  directory,
  silent: false,
  configureBuckets: buckets.map(name => ({ name })),
});
server.middleware.unshift(async (ctx, next) => {
  if ((ctx.get('x-amz-content-sha256') || '').startsWith('STREAMING-')) {
    const body = ctx.req.pipe(dechunk());
    body.headers = ctx.req.headers;
    ctx.req.headers['content-length'] = ctx.get('x-amz-decoded-content-length');
    ctx.req = body;
  }
  await next();
});
server.run().then(() => console.log(`S3 stand-in listening on 127.0.0.1:${port}`));
