const { test, before, after } = require('node:test');
const assert = require('node:assert');
const { launch, open, assertNoErrors } = require('./browser');

// The step lines of Default.aspx's result, whose markup the page renders.
const stepLines = async page =>
    ((await page.textContent('#labelResult')).match(/step \[\d\] generated result \[[0-9a-f-]{36}\]/g) || []).length;
let browser;
before(async () => { browser = await launch(); });
after(() => browser.close());

test('Default.aspx: a started operation shows the popup, then its ten result lines', async () => {
    const page = await open(browser, '/Default.aspx');

    await page.click('#startExecutionBtn');
    await page.waitForSelector('#ppp', { state: 'visible' });
    assert.match(await page.textContent('#ppp'), /Зачекайте/);
    assert.ok(await page.isVisible('#ceb'));
    await page.waitForFunction(() => parseInt(document.getElementById('ppsl').textContent) >= 2);
    await page.waitForSelector('#ppp', { state: 'hidden', timeout: 20000 });

    assert.strictEqual(await stepLines(page), 10);
    assertNoErrors(page);
});

test('Default.aspx: cancel aborts the operation without posting the form, and a new start runs', async () => {
    const page = await open(browser, '/Default.aspx');
    await page.click('#startExecutionBtn');
    await page.waitForSelector('#ppp', { state: 'visible' });
    await page.waitForTimeout(1500);
    const posts = [];
    page.on('request', request => { if (request.method() === 'POST') posts.push(request.url()); });

    const [cancelAnswer] = await Promise.all([
        page.waitForResponse(response => response.url().includes('upec=upece')),
        page.click('#ceb')
    ]);

    assert.match(await cancelAnswer.text(), /"ExecutionResult":"Porcess aborted"/);
    await page.waitForSelector('#ppp', { state: 'hidden' });
    await page.waitForTimeout(1500);
    assert.deepStrictEqual(posts, []);
    assert.strictEqual((await page.textContent('#labelResult')).trim(), '');
    await page.click('#startExecutionBtn');
    await page.waitForFunction(() => document.getElementById('labelResult').textContent.includes('step'), null, { timeout: 20000 });
    assert.strictEqual(await stepLines(page), 10);
    assertNoErrors(page);
});

test('a caller page starts from GetClientStartScript and gets ExecutionComplete', async () => {
    const page = await open(browser, '/tests/LongOperations.aspx');

    await page.click('#startButton');
    await page.waitForSelector('#ppp', { state: 'visible' });
    await page.waitForFunction(() => document.getElementById('result').textContent !== '', null, { timeout: 15000 });

    assert.strictEqual(await page.textContent('#result'), 'complete: executed');
    await page.waitForSelector('#ppp', { state: 'hidden' });
    assertNoErrors(page);
});

test('a page that reserves an operation on its first load waits for it at once', async () => {
    const page = await open(browser, '/tests/LongOperations.aspx?mode=onload');

    await page.waitForSelector('#ppp', { state: 'visible' });
    await page.waitForFunction(() => document.getElementById('result').textContent !== '', null, { timeout: 15000 });

    assert.strictEqual(await page.textContent('#result'), 'complete: executed');
    assertNoErrors(page);
});

test('a start is refused without an executor method, and a throwing executor ends with its message', async () => {
    const refused = await open(browser, '/tests/LongOperations.aspx?mode=none');
    const polls = [];
    refused.on('request', request => { if (request.url().includes('upec=upegs')) polls.push(request.url()); });
    await Promise.all([refused.waitForEvent('dialog'), refused.click('#startButton')]);
    await refused.waitForTimeout(1500);
    assert.deepStrictEqual(refused.dialogs, ['An error hase occured when starting process']);
    assert.deepStrictEqual(polls, []);
    assert.ok(!(await refused.isVisible('#ppp')));
    assertNoErrors(refused);

    const failing = await open(browser, '/tests/LongOperations.aspx?mode=throws');
    await failing.click('#startButton');
    await failing.waitForSelector('#ppp', { state: 'visible' });
    await failing.waitForSelector('#ppp', { state: 'hidden', timeout: 15000 });
    assert.deepStrictEqual(failing.dialogs, ['executor failed']);
    assert.strictEqual(await failing.textContent('#result'), '');
    assertNoErrors(failing);
});

test('a postback carrying the GUID of a failed operation raises ExecutionFailed', async () => {
    const page = await open(browser, '/tests/LongOperations.aspx?mode=throws');
    const guid = await page.evaluate(async () => {
        const answer = await (await fetch(location.href + '&upec=upse&elemid=upe')).text();
        return JSON.parse(new DOMParser().parseFromString(answer, 'text/html').getElementById('upe').textContent).ExecutionResult;
    });
    await page.waitForTimeout(3000);

    await page.evaluate(guid => {
        document.getElementById('upe_ClientState').value = JSON.stringify({ processGUID: guid });
    }, guid);
    await Promise.all([page.waitForNavigation(), page.click('#postBackButton')]);

    assert.strictEqual(await page.textContent('#result'), 'failed: executor failed');
    assertNoErrors(page);
});
