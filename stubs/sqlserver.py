#!/usr/bin/env python3
"""Stand-in for SQL Server: speaks enough TDS (with MARS) on 127.0.0.1:1433 for Mono's
System.Data.SqlClient and hands each statement to SQLite.
Usage: python3 stubs/sqlserver.py DBFILE [SQLFILE...]  (each SQLFILE is run once at start)"""
import datetime, re, socket, sqlite3, struct, sys, threading

COLLATION = bytes.fromhex('0904d00034')


def connect():
    con = sqlite3.connect(sys.argv[1], isolation_level=None, check_same_thread=False)
    con.create_function('getdate', 0, lambda: datetime.datetime.now().isoformat(' ', 'seconds'))
    return con


def tsql(sql):
    return re.sub(r'\bint\s+IDENTITY\s*\(1,\s*1\)\s+PRIMARY\s+KEY', 'INTEGER PRIMARY KEY', sql, flags=re.I)


def us(s, n=1):  # a string with its length in characters, as B_VARCHAR (n=1) or US_VARCHAR (n=2)
    return len(s).to_bytes(n, 'little') + s.encode('utf-16le')


def token(t, body):
    return bytes([t]) + struct.pack('<H', len(body)) + body


def done(count, status=0x10):
    return struct.pack('<BHHQ', 0xFD, status, 0, count)


def rpc_params(m, i):
    params = []
    while i < len(m):
        name = m[i + 1:i + 1 + 2 * m[i]].decode('utf-16le').lstrip('@')
        i += 2 + 2 * m[i]
        t = m[i]
        if t == 0xE7:  # NVARCHAR
            n = struct.unpack_from('<H', m, i + 8)[0]
            v, i = (None if n == 0xFFFF else m[i + 10:i + 10 + n].decode('utf-16le')), i + 10 + (n % 0xFFFF)
        elif t == 0x26:  # INTN
            n = m[i + 2]
            v, i = (int.from_bytes(m[i + 3:i + 3 + n], 'little', signed=True) if n else None), i + 3 + n
        elif t in (0x6A, 0x6C):  # DECIMALN, NUMERICN
            scale, n = m[i + 3], m[i + 4]
            v = int.from_bytes(m[i + 6:i + 5 + n], 'little') * (1 if m[i + 5] else -1) if n else None
            v, i = (v / 10 ** scale if scale and v is not None else v), i + 5 + n
        else:
            raise sqlite3.NotSupportedError('parameter type 0x%02X' % t)
        params.append((name, v))
    return params


def result(cur):
    rows = cur.fetchall()
    if not cur.description:
        return done(max(cur.rowcount, 0))
    cols, meta = [], b''
    for k, d in enumerate(cur.description):
        v = next((r[k] for r in rows if r[k] is not None), None)
        t = 'i' if isinstance(v, int) else 'f' if isinstance(v, float) else 's'
        cols.append(t)
        meta += struct.pack('<IH', 0, 1) + {'i': b'\x26\x08', 'f': b'\x6d\x08', 's': b'\xe7\x40\x1f' + COLLATION}[t] + us(d[0])
    out = b'\x81' + struct.pack('<H', len(cols)) + meta
    for r in rows:
        out += b'\xd1'
        for t, v in zip(cols, r):
            if v is None:
                out += b'\xff\xff' if t == 's' else b'\x00'
            elif t == 's':
                b = str(v).encode('utf-16le')
                out += struct.pack('<H', len(b)) + b
            else:
                out += struct.pack('<Bq' if t == 'i' else '<Bd', 8, v)
    return out + done(len(rows))


def reply(con, typ, m):
    if typ == 0x12:  # PRELOGIN: no encryption, MARS as asked
        i, mars = 0, 0
        while m[i] != 0xFF:
            if m[i] == 4:
                mars = m[struct.unpack_from('>H', m, i + 1)[0]]
            i += 5
        return bytes([1, 0, 11, 0, 1, 4, 0, 12, 0, 1, 0xFF, 2, mars])
    if typ == 0x10:  # LOGIN7
        ack = token(0xAD, b'\x01\x74\x00\x00\x04' + us('sqlserver.py') + b'\x01\x00\x00\x00')
        return ack + token(0xE3, b'\x07\x05' + COLLATION + b'\x00') + done(0, 0)
    i = struct.unpack_from('<I', m)[0]
    try:
        if typ == 1:  # SQL batch
            return result(con.execute(tsql(m[i:].decode('utf-16le'))))
        params = rpc_params(m, i + 6)  # RPC: sp_executesql @stmt, @params, then the values
        return result(con.execute(tsql(params[0][1]), dict(params[2:])))
    except sqlite3.Error as e:
        body = struct.pack('<iBB', 50000, 1, 16) + us(str(e), 2) + us('sqlserver.py') + us('') + struct.pack('<i', 1)
        return token(0xAA, body) + done(0, 2)


def serve(sock):
    con, f, buf, seq = connect(), sock.makefile('rb'), {}, {}
    while True:
        h = f.read(8)
        if len(h) < 8:
            return
        sid = None
        if h[0] == 0x53:  # SMP header (16 bytes); a DATA frame holds one TDS packet
            flags, sid = struct.unpack_from('<xBH', h)
            f.read(8)
            if flags != 8:
                continue
            h = f.read(8)
        pkt = h + f.read(struct.unpack_from('>H', h, 2)[0] - 8)
        buf[sid] = buf.get(sid, b'') + pkt[8:]
        if not pkt[1] & 1:
            continue
        out = reply(con, pkt[0], buf.pop(sid))
        for k in range(0, len(out), 4088):
            part = out[k:k + 4088]
            p = struct.pack('>BBHHBB', 4, int(k + 4088 >= len(out)), len(part) + 8, 0, 1, 0) + part
            if sid is not None:
                seq[sid] = seq.get(sid, 0) + 1
                p = struct.pack('<BBHIII', 0x53, 8, sid, len(p) + 16, seq[sid], 0xFFFFFFFF) + p
            sock.sendall(p)


for path in sys.argv[2:]:
    connect().executescript(tsql(open(path, encoding='utf-8').read()))
srv = socket.create_server(('127.0.0.1', 1433))
while True:
    threading.Thread(target=serve, args=(srv.accept()[0],), daemon=True).start()
